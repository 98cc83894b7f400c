// Capture the flag: the lobby and its doors, the match, scoring, the end, and the rules they rest on.
// The second player is driven straight through the server stand-in's endpoint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CtfTests
    {
        /// <summary>
        /// These values serve both as the map names sent to ctf.php and, with "Scenes/World/" in
        /// front, as the scene paths compared with Scenes.Current.
        /// </summary>
        const string Lobby = Scenes.CtfLobby, Arena = Scenes.CtfArena;

        /// <summary>A player who is only a session on the server: he answers READY, loads, scores and leaves by hand.</summary>
        class Other
        {
            /// <summary>
            /// Every Other and every Login call share this one static client, and each request
            /// blocks on Result.
            /// </summary>
            static readonly HttpClient http = new HttpClient();
            readonly string address;
            public readonly string Uid;

            /// <summary>
            /// The constructor logs in at once and keeps the uid, so each later Ctf call acts as
            /// this session.
            /// </summary>
            public Other(GameServer.Server server, string name, string password)
            {
                address = server.Address;
                Uid = Login(server, name, password);
            }

            public static string Login(GameServer.Server server, string name, string password)
            {
                var form = new FormUrlEncodedContent(new[] { KeyValuePair.Create("nickname", name), KeyValuePair.Create("password", password) });
                // The form posts nickname and password to the classic login endpoint, and the
                // reply body minus its first two characters is taken as the uid.
                return http.PostAsync(server.Address + "/events/game/classic/login/", form).Result.Content.ReadAsStringAsync().Result.Substring(2);
            }

            /// <summary>
            /// The action goes into the query unescaped, so callers append parameters to it:
            /// "ready&amp;side=1" sends do=ready&amp;side=1. Only the map is escaped, and it
            /// defaults to the lobby.
            /// </summary>
            public JsonNode Ctf(string what, string map = Lobby) =>
                JsonNode.Parse(http.GetStringAsync(address + "/v2/ctf.php?uid=" + Uid + "&classic=1&map=" + Uri.EscapeDataString(map) + "&do=" + what).Result);
        }

        /// <summary>Aria straight into a CTF map (the flags are the arena's props), Novice as the other player.</summary>
        static Play Enter(string map, out Other other)
        {
            // Play must exist first, since both logins below go through game.Server.
            var game = new Play("Scenes/World/" + map);
            // The game itself runs under the first login's uid, on the map named by g_map.
            Globals.uid = Other.Login(game.Server, "Aria", "aria123");
            Globals.g_map = map;
            other = new Other(game.Server, "Novice", "novice123");
            // The test fails here unless the game has received its first CTF state.
            Assert.True(Play.Until(() => CTFMatch.State != null), "no answer from ctf.php");
            return game;
        }

        /// <summary>
        /// Reads the player's position and drops z.
        /// </summary>
        static Vector2 At => GameObject.Find("/Player").transform.position;

        /// <summary>
        /// Teleports the player, sets the facing direction, then runs 0.1 s of game time before the
        /// caller presses or asserts.
        /// </summary>
        static void Put(float x, float y, string facing = "down")
        {
            GameObject.Find("/Player").transform.position = new Vector3(x, y, 0f);
            Movement.player_anim_direction = facing;
            Play.Run(0.1f);
        }

        /// <summary>
        /// Side is Left (blue) or Right (red), and the text comes back with its rich-text tags,
        /// which the asserts compare verbatim.
        /// </summary>
        static string Board(string side) => GameObject.Find("/CTFReadyHUD/" + side + "/Text").GetComponent<TMPro.TextMeshProUGUI>().text;

        /// <summary>
        /// ToHtmlStringRGB gives six hex digits with no '#', so the expected strings add
        /// "&lt;color=#" themselves.
        /// </summary>
        static string Hex(TeamZone.Side side) => ColorUtility.ToHtmlStringRGB(TeamZone.Colour(side));

        static bool Shows(string text) => Play.Screen.Contains(text);

        /// <summary>
        /// Space is pressed on each check until the dialog reports closed, with a limit of 5 passed
        /// to Until, then 0.2 s more runs.
        /// </summary>
        static void CloseDialog() { Assert.True(Play.Until(() => { Play.Press(Key.Space); return !Dialog.Open; }, 5)); Play.Run(0.2f); }

        /// <summary>Blue READY at the blue door, red READY from the other player: both go to the arena and load.</summary>
        static void StartMatch(Other other, bool waitCountdown = true)
        {
            // The game's own load only brings the state to starting with myLoaded 1, and the other
            // player's "loaded" then turns the server's match to running.
            BothReady(other);
            Assert.True(Play.Until(() => Scenes.Current == "Scenes/World/" + Arena && CTFConfig.Current != null));
            Assert.True(Play.Until(() => CTFMatch.State.myLoaded == 1 && CTFMatch.State.state == "starting"));
            Assert.Equal("running", (string)other.Ctf("loaded", Arena)["state"]);
            // With waitCountdown false the caller returns during the countdown so it can watch it.
            if (waitCountdown) Assert.True(Play.Until(() => CTFMatch.State.state == "running" && CTFMatch.State.startsIn == 0 && Globals.canMove));
        }

        static void BothReady(Other other)
        {
            // This is the blue door spot facing down: the first Space opens the prompt and the
            // second answers yes, as Job1 shows.
            Put(10f, -19.6f);
            Play.Press(Key.Space);
            Play.Press(Key.Space);
            Assert.True(Play.Until(() => CTFMatch.State.blueReady == 1));
            // Side 1 is red and side 2 is blue, as ServerMatchSteps confirms through redReady and
            // myTeam.
            other.Ctf("ready&side=1");
        }

        [Fact]
        public void Job1_LobbyBoardsDoorsAndReady()
        {
            using var game = Enter(Lobby, out var other);
            Play.Run(0.2f);
            // Before anyone is ready, each board shows its team name in its team colour over a red
            // X and "Pas pret".
            Assert.Equal("<color=#" + Hex(TeamZone.Side.Blue) + ">Equipe bleue</color>\n<color=#D35F5F>X</color> Pas pret", Board("Left"));
            Assert.Equal("<color=#" + Hex(TeamZone.Side.Red) + ">Equipe rouge</color>\n<color=#D35F5F>X</color> Pas pret", Board("Right"));

            // At the red door from the hall: not in that team's room.
            Put(38f, -20.5f, "up");
            Play.Press(Key.Space);
            Assert.True(Dialog.Open);
            Assert.True(Shows("Va te placer dans ta salle d'equipe avant de repondre."));
            CloseDialog();

            // In the blue room facing its door: asked, Oui answers READY.
            Put(10f, -19.6f);
            // The spot counts as the blue room, which is what lets the door ask instead of
            // refusing.
            Assert.Equal(TeamZone.Side.Blue, TeamZone.Mine);
            Play.Press(Key.Space);
            Assert.True(MatchPrompt.Open);
            Assert.True(Shows("Ton equipe est prete ?"));
            // Clearing the sounds first means the "select" check sees only the sounds of the
            // answer.
            AudioSource.Heard.Clear();
            Play.Press(Key.Space);
            Assert.True(Play.Until(() => Board("Left").EndsWith("<color=#5FD35F>V</color> Pret (1)")));
            Assert.Contains("select", AudioSource.Heard);
            // The server's view, read through the other session, confirms the READY.
            Assert.Equal(1, (int)other.Ctf("state")["blueReady"]);
        }

        [Fact]
        public void Job2_TheMatchTravelsCountsDownAndForcesPvp()
        {
            using var game = Enter(Lobby, out var other);
            StartMatch(other, false);
            // The arrival point in the arena is (10, -20), and the held key below must leave it
            // unchanged.
            Assert.Equal(new Vector2(10f, -20f), At);
            Assert.Equal("Scenes/World/" + Arena, Scenes.Current);
            // 3, 2, 1 while nobody moves or attacks, then the fight and the music.
            Assert.True(Play.Until(() => GameObject.Find("/CTFCountdown") != null));
            Assert.False(Globals.canMove || Globals.canAttack);
            Assert.Equal("depart_3", GameObject.Find("/CTFCountdown/Number").GetComponent<Image>().sprite.name);
            Play.Hold(Key.LeftArrow, 1f);
            Assert.Equal(new Vector2(10f, -20f), At);
            Assert.True(Play.Until(() => Globals.canMove && Globals.canAttack, 5));
            Assert.True(GameObject.Find("/Music").GetComponent<AudioSource>().isPlaying);
            Assert.Equal("ctf", GameObject.Find("/Music").GetComponent<AudioSource>().clip.name);
            // The clock, MM:SS at the top, calm then urgent.
            Assert.True(Play.Until(() => Digits() == "chiffres_1 chiffres_5 chiffres_9" || Digits() == "chiffres_2 chiffres_0 chiffres_0"));
            // With the length cut to 50 s, less than a minute is left, and the urgent digit
            // sprites are numbered 60 plus the digit, so 0:45 reads chiffres_60 chiffres_64
            // chiffres_65.
            game.Server.Data["ctf"]["length"] = 50;
            Assert.True(Play.Until(() => Digits().StartsWith("chiffres_60 chiffres_64")));
            // PvP forced on; the switch refuses.
            Assert.True(Pvp.Forced && Pvp.Active);
            AudioSource.Heard.Clear();
            // With PvP forced, the PvP key leaves Pvp.On false and the last sound heard is error.
            Play.Press(Key.NumpadPlus);
            Assert.False(Pvp.On);
            Assert.Equal("error", AudioSource.Heard.Last());
        }

        [Fact]
        public void Job2_TheLastToLoadIsFrozenThroughTheNumbers()
        {
            using var game = Enter(Lobby, out var other);
            // The loading screens a login leaves behind, which shut and reopen the input gate on every trip.
            var screens = Scenes.Make("LoadingScreens");
            screens.AddComponent<Loading>();
            // DontDestroyOnLoad keeps the loading screens alive through the trip to the arena.
            UnityEngine.Object.DontDestroyOnLoad(screens);
            BothReady(other);
            // The other player loads before this game does.
            other.Ctf("loaded", Arena);
            // His own "loaded" starts the match, and his loading screen closes under the numbers.
            Assert.True(Play.Until(() => GameObject.Find("/CTFCountdown") != null));
            Loading.close = true;
            // After the loading screen closes, 2.5 s of holding left must neither move the player
            // nor lift preventEverything, canMove or canAttack before the countdown ends.
            Play.Hold(Key.LeftArrow, 2.5f);
            Assert.Equal(new Vector2(10f, -20f), At);
            Assert.False(Globals.preventEverything || Globals.canMove || Globals.canAttack);
            Assert.True(Play.Until(() => Globals.canMove && Globals.canAttack, 5));
            Assert.True(GameObject.Find("/Music").GetComponent<AudioSource>().isPlaying);
            Play.Hold(Key.LeftArrow, 0.5f);
            // Once released, the same key moves the player left of the arrival x.
            Assert.True(At.x < 10f);
        }

        /// <summary>
        /// Only enabled digit images with a sprite count, and a missing clock gives an empty string
        /// through the ?. and ?? fallback.
        /// </summary>
        static string Digits() => string.Join(" ", GameObject.Find("/CTFClock/Digits")?.GetComponentsInChildren<Image>()
            .Where(i => i.enabled && i.sprite != null).Select(i => i.sprite.name) ?? new string[0]);

        [Fact]
        public void Job3_TheOtherFlagInTheOwnZoneScores()
        {
            using var game = Enter(Lobby, out var other);
            StartMatch(other);
            // The check waits for both flag props to sync before reaching for one.
            Assert.True(Play.Until(() => NetSync.instance.Props.Count == 2));
            Put(40f, -11.3f);                                  // above the red flag, facing it
            Play.Press(Key.Space);
            // The press at that spot picks up the red flag.
            Assert.True(Play.Until(() => Carry.HeldId == "ctf_flag_red"));
            Put(44f, -20f);                                    // the red side's zone: not his
            // Holding the flag for 1.5 s in the enemy zone neither scores nor drops it.
            Play.Run(1.5f);
            Assert.True(Carry.Holding);
            Put(4f, -20f);                                     // his own zone
            // Entering his own zone scores at once, and the assert after it shows the flag is let
            // go.
            Assert.True(Play.Until(() => CTFMatch.State.blueScore == 1));
            Assert.False(Carry.Holding);
            // The server's count matches the game's.
            Assert.Equal(1, (int)other.Ctf("state", Arena)["blueScore"]);
            Assert.Equal(0, CTFMatch.State.redScore);

            Put(8f, -11.3f);                                   // his own flag does not score
            Play.Press(Key.Space);
            Assert.True(Play.Until(() => Carry.HeldId == "ctf_flag_blue"));
            Put(4f, -20f);
            Play.Run(1.5f);
            Assert.True(Carry.Holding);
            // His own flag is still held, and the server score stays at 1.
            Assert.Equal(1, (int)other.Ctf("state", Arena)["blueScore"]);
        }

        [Fact]
        public void Job4_TheEndSendsEveryoneBackToTheLobby()
        {
            using var game = Enter(Lobby, out var other);
            StartMatch(other);
            // A length of 0 ends the running match, as ServerMatchSteps also shows.
            game.Server.Data["ctf"]["length"] = 0;
            Assert.True(Play.Until(() => Scenes.Current == "Scenes/World/" + Lobby && WaitingRoom.Current != null));
            Play.Run(0.2f);
            Assert.Equal(new Vector2(10f, -15f), At);                      // his own team's room
            // The other player is still in the arena: the match is not over for the lobby, its doors say wait.
            Assert.Equal("ended", (string)other.Ctf("state", Arena)["state"]);
            Assert.False(GameObject.Find("/CTFReadyHUD/Left").activeSelf);
            Put(10f, -19.6f);
            Play.Press(Key.Space);
            Assert.True(Shows("Une partie est deja en cours, attends qu'elle se termine."));
            Assert.False(MatchPrompt.Open);
            CloseDialog();
            // The last player leaving the arena resets the server to waiting, and the lobby then
            // shows its boards again and drops forced PvP.
            Assert.Equal("waiting", (string)other.Ctf("leave", Arena)["state"]);
            Assert.True(Play.Until(() => CTFMatch.State.state == "waiting" && GameObject.Find("/CTFReadyHUD/Left").activeSelf));
            Assert.False(Pvp.Forced);
        }

        [Fact]
        public void Job4_NoTeamInTheArenaGoesToTheLobby()
        {
            using var game = Enter(Arena, out var other);
            // Entering the arena with no match sends the player to the lobby at (24, -30), not
            // into a team room.
            Assert.True(Play.Until(() => Scenes.Current == "Scenes/World/" + Lobby && WaitingRoom.Current != null));
            Play.Run(0.2f);
            Assert.Equal(new Vector2(24f, -30f), At);
        }

        [Fact]
        public void DoorRefusesWithoutArenaAndOutsideTheLobby()
        {
            using var game = Enter(Lobby, out var other);
            // An empty arena name makes a yes at the door answer with the no-arena message.
            game.Server.Data["ctf"]["arena"] = "";
            Put(38f, -19.6f);
            Play.Press(Key.Space);
            Play.Press(Key.Space);
            Assert.True(Play.Until(() => Shows("Aucune arene n'est configuree pour le moment.")));
            CloseDialog();
            // Once g_map names a map other than the lobby, the same door answers as if the player
            // were outside his team room.
            Globals.g_map = "Vesparae/Western Noxiromel/Namia/Plaine";
            Play.Press(Key.Space);
            Play.Press(Key.Space);
            Assert.True(Play.Until(() => Shows("Va te placer dans ta salle d'equipe avant de repondre.")));
            // Neither refusal recorded a READY on the red side.
            Assert.Equal(0, CTFMatch.State.redReady);
        }

        [Fact]
        public void CaptureZoneChecksSideFlagStateAndCooldown()
        {
            using var game = Enter(Lobby, out var other);
            var player = GameObject.Find("/Player").GetComponent<Collider2D>();
            // A bare prop whose type is FlagBlue meets a red zone that captures FlagBlue, so only
            // team 1 holding "f" while running should score.
            var prop = Scenes.Make("Flag").AddComponent<NetProp>();
            prop.id = "f"; prop.type = "FlagBlue";
            var zone = Scenes.Make("Zone").AddComponent<CaptureZone>();
            zone.side = TeamZone.Side.Red; zone.flagType = "FlagBlue";
            int points = 0;
            CaptureZone.OnCapture = () => points++;
            // OnTriggerStay2D is non-public, so it is called through reflection with the player's
            // collider.
            var stay = typeof(CaptureZone).GetMethod("OnTriggerStay2D", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each touch replaces the whole match state and the held id before the trigger fires.
            void Touch(string state, int team, string held) { CTFMatch.State = new CTFState { ok = 1, state = state, myTeam = team }; Carry.HeldId = held; stay.Invoke(zone, new object[] { player }); }
            Touch("starting", 1, "f"); Assert.Equal(0, points);        // not running
            Touch("running", 2, "f"); Assert.Equal(0, points);         // the other side's zone
            Touch("running", 1, ""); Assert.Equal(0, points);          // empty-handed
            prop.type = "FlagRed";
            Touch("running", 1, "f"); Assert.Equal(0, points);         // his own flag
            prop.type = "FlagBlue";
            Touch("running", 1, "f"); Assert.Equal(1, points);
            Touch("running", 1, "f"); Assert.Equal(1, points);         // cooldown
            // Two touches in a row score once, and after 1.05 s a third scores again, so the
            // cooldown ends within 1.05 s.
            Play.Run(1.05f);
            Touch("running", 1, "f"); Assert.Equal(2, points);
        }

        [Fact]
        public void ClockDigitsAndCountdownRelease()
        {
            using var game = Enter(Lobby, out var other);
            CTFClock.Open();
            // 125 s reads 2:05 in calm digits, while 60 s below reads 1:00 with the digits offset
            // by 60.
            CTFMatch.State = new CTFState { ok = 1, state = "running", secondsLeft = 125 };
            Engine.Step(0.02f);
            Assert.Equal("chiffres_2 chiffres_0 chiffres_5", Digits());
            CTFMatch.State.secondsLeft = 60;
            Engine.Step(0.02f);
            Assert.Equal("chiffres_61 chiffres_60 chiffres_60", Digits());
            // Minutes are not padded: 65 s gives "1:05".
            Assert.Equal("1:05", CTFMatch.Clock(65));

            bool released = false;
            // A 3-second countdown has not released input at 2.9 s but has by 3.1 s, and then
            // movement and attacks are allowed.
            CTFCountdown.Play(3, () => released = true);
            Play.Run(2.9f);
            Assert.False(released || Globals.canMove);
            Play.Run(0.2f);
            Assert.True(released && Globals.canMove && Globals.canAttack);
            bool now = false;
            // A countdown of 0 runs its callback at once, before any frame.
            CTFCountdown.Play(0, () => now = true);
            Assert.True(now);
        }

        [Fact]
        public void ServerMatchSteps()
        {
            // This test runs the server alone with no game, driving both players over HTTP.
            var server = GameServer.Server.Start();
            try
            {
                server.Data["ctf"]["countdown"] = 0;
                // The sides come from each ready's side parameter, not from the login, so here the
                // first login plays red.
                var red = new Other(server, "Aria", "aria123");
                var blue = new Other(server, "Novice", "novice123");
                // A READY sent with the arena as map is refused as not being in the room.
                Assert.Equal("notinroom", (string)red.Ctf("ready&side=1", Arena)["note"]);
                var s = red.Ctf("ready&side=1");
                Assert.Equal("ready", (string)s["note"]);
                Assert.Equal("waiting", (string)s["state"]);
                Assert.Equal(1, (int)s["redReady"]);
                // The second side's READY starts the match, and the answer names the team, the
                // arena and the lobby.
                s = blue.Ctf("ready&side=2");
                Assert.Equal("starting", (string)s["state"]);
                Assert.Equal(2, (int)s["myTeam"]);
                Assert.Equal(Arena, (string)s["arena"]);
                Assert.Equal(Lobby, (string)s["lobby"]);
                // A READY during starting is answered busy.
                Assert.Equal("busy", (string)red.Ctf("ready&side=1")["note"]);
                // A capture before the match runs scores nothing.
                Assert.Equal(0, (int)red.Ctf("capture", Arena)["redScore"]);
                // The first "loaded" keeps the match starting, and the second turns it to running
                // with 120 s left.
                Assert.Equal("starting", (string)red.Ctf("loaded", Arena)["state"]);
                s = blue.Ctf("loaded", Arena);
                Assert.Equal("running", (string)s["state"]);
                Assert.Equal(120, (int)s["secondsLeft"]);
                // A capture while running scores 1 for the capturer's side.
                Assert.Equal(1, (int)red.Ctf("capture", Arena)["redScore"]);
                server.Data["ctf"]["length"] = 0;
                // Leaving after time is up answers ended while the other player is still in.
                Assert.Equal("ended", (string)red.Ctf("leave", Arena)["state"]);
                s = blue.Ctf("leave", Arena);
                // The last leave resets the match to waiting, with the scores and the team back at
                // 0.
                Assert.Equal("waiting", (string)s["state"]);
                Assert.Equal(0, (int)s["redScore"]);
                Assert.Equal(0, (int)s["myTeam"]);
            }
            finally { server.Stop(); }
        }
    }
}
