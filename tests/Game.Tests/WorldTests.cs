// The world: walking, chat, signs, teleports, day and night, death and revival, the PvP switch,
// experience and the scenery, played through the host's maps; then the rules they rest on.
using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests of play on the maps; most boot a map directly through Map, while those that need the
    /// saved character log in.
    /// </summary>
    public class WorldTests
    {
        /// <summary>
        /// Full scene paths, compared with Scenes.Current; Globals.g_map holds the bare names.
        /// </summary>
        const string Inn = "Scenes/World/" + Scenes.InnMap, Field = "Scenes/World/" + Scenes.FieldMap;

        static GameObject Player => GameObject.Find("/Player");
        static Vector3 At => Player.transform.position;
        /// <summary>
        /// Empty when the part has no sprite, so the StartsWith checks fail instead of throwing.
        /// </summary>
        static string SpriteOf(string part) => Player.transform.Find(part).GetComponent<SpriteRenderer>().sprite?.name ?? "";
        /// <summary>
        /// The width of a bar's stretching middle piece, which stands for its fill.
        /// </summary>
        static float BarWidth(string bar) => GameObject.Find("/UI/Canvas/MainBox/" + bar + "/Repeat").GetComponent<RectTransform>().sizeDelta.x;
        /// <summary>
        /// A bar counts as shown while its left cap's image is enabled.
        /// </summary>
        static bool BarShown(string bar) => GameObject.Find("/UI/Canvas/MainBox/" + bar + "/Left").GetComponent<Image>().enabled;
        /// <summary>
        /// An empty log gives "" so a test can compare before anything is said.
        /// </summary>
        static string LastLog => Chat.Log.Count == 0 ? "" : Chat.Log[Chat.Log.Count - 1];

        /// <summary>A map booted directly, the player put somewhere and left a few frames to settle.</summary>
        static Play Map(string scene, float x, float y)
        {
            var game = new Play(scene);
            // One 0.02 s step lets Start place the player before the test moves him.
            Engine.Step(0.02f);
            Player.transform.position = new Vector3(x, y, 0f);
            Play.Run(0.1f);
            return game;
        }

        /// <summary>
        /// Opens chat, types the line and sends it.
        /// </summary>
        static void Chatted(string line) { Play.Press(Key.Enter); Play.Type(line); Play.Press(Key.Enter); }

        /// <summary>
        /// Reads one field of the logged-in character as saved on the server.
        /// </summary>
        static string Saved(Play game, int field) => game.Server.AccountOf(Globals.uid).Character[field];

        /// <summary>
        /// True while any active child of the loading canvas shows an image with alpha above 0;
        /// false when the canvas is absent.
        /// </summary>
        static bool LoadingShown()
        {
            var canvas = GameObject.Find("/LoadingScreens/Canvas");
            if (canvas == null) return false;
            foreach (Transform t in canvas.transform)
                if (t.gameObject.activeInHierarchy && t.GetComponent<Image>().color.a > 0f) return true;
            return false;
        }

        // ----- the jobs ------------------------------------------------------------------

        [Fact]
        public void WalkingArrivesAtTheSavedSpotAndMovesWithTheArrows()
        {
            using var game = new Play();
            game.LogIn();
            Engine.Step(0.02f);                                  // Start runs on the first frame
            Assert.Equal(Inn, Scenes.Current);
            // The saved spot and facing.
            Assert.Equal(new Vector3(21.5f, -17.85f, 0f), At);
            Assert.Equal("down", Movement.player_anim_direction);
            Assert.Equal("Aria", GameObject.Find("/Player/PlayerName/Text").GetComponent<Text>().text);
            Assert.True(Play.Until(() => !LoadingShown() && !Globals.preventEverything), "the loading screen stayed up");

            Play.Hold(Key.RightArrow, 0.5f);
            // From 21.5, 6.6 × 0.5 = 3.3 gives 24.8; the range allows for frame timing.
            Assert.InRange(At.x, 24.6f, 25f);                    // 0.5 s at 6.6 a second
            Assert.Equal(-17.85f, At.y, 2);
            Assert.Equal("right", Movement.player_anim_direction);
            // Sprite names start with the character's race and numbers: body 93, hairstyle 3,
            // weapon 1.
            Assert.StartsWith("Elfe-Femme_", SpriteOf("Skeleton"));
            Assert.StartsWith("93_", SpriteOf("Body"));
            Assert.StartsWith("3_", SpriteOf("Hairstyle"));
            Assert.StartsWith("1_", SpriteOf("Weapon"));

            Globals.currentHP = 30; Globals.maxHP = 60;
            Play.Run(0.1f);
            // Half HP: half of the full width of 91 seen in the bar test is 45.5, expected as 46.
            Assert.Equal(46f, BarWidth("HP"));
        }

        [Fact]
        public void TheCameraFollowsAndStopsAtTheMapsEdgeOrTheMapConfigArea()
        {
            using var game = Map(Inn, 24f, -20f);
            // At 24,-20 the camera sits on the player.
            Assert.Equal(24f, Camera.main.transform.position.x, 2);
            Assert.Equal(-20f, Camera.main.transform.position.y, 2);
            Player.transform.position = new Vector3(1f, -1f, 0f);
            Play.Run(0.1f);
            // Half the view is 5 high and 5 * 4/3 wide: the floor runs 0..48 and -40..0.
            Assert.Equal(20f / 3f, Camera.main.transform.position.x, 2);
            Assert.Equal(-5f, Camera.main.transform.position.y, 2);
            game.Dispose();

            using var field = Map(Field, 1f, -1f);
            // On the field the stops move in to a left edge of 2 and a top of −1.
            Assert.Equal(2f + 20f / 3f, Camera.main.transform.position.x, 2);
            Assert.Equal(-6f, Camera.main.transform.position.y, 2);
        }

        [Fact]
        public void ChatSaysALineWithABubbleAndRunsCommands()
        {
            using var game = Map(Inn, 24f, -20f);
            Assert.True(Globals.canChat);
            Play.Press(Key.Enter);
            Assert.True(Chat.Typing);
            Play.Type("Bonjour");
            Assert.Equal("Bonjour", Chat.Draft);
            Play.Press(Key.Enter);
            Assert.Equal(Globals.nickname + ": Bonjour", LastLog);
            Play.Run(0.3f);
            // The bubble shows the line after 0.3 s.
            Assert.Contains("/ChatBubble/Text: Bonjour", Play.Screen);
            Chatted("/hair 12");
            Assert.Equal(12, Globals.skin_hairstyle);
            Assert.StartsWith("12_", SpriteOf("Hairstyle"));
            // 59 is out of range and leaves the hairstyle at 12.
            Chatted("/hair 59");
            Assert.Equal("Ce numéro n'existe pas.", LastLog);
            Chatted("/invite bob");
            Assert.Equal("Les groupes n'existent que dans Reborn.", LastLog);
            // F1 opens the log; /exit then quits the game.
            Play.Press(Key.F1);
            Assert.True(Chat.LogOpen);
            Chatted("/exit");
            Assert.True(Engine.Quit);
        }

        [Fact]
        public void TheSignOpensWhenFacedAndPagesToItsEnd()
        {
            using var game = Map(Inn, 20f, -17.85f);
            Play.Hold(Key.LeftArrow, 0.4f);                       // up against the post, facing it
            Play.Press(Key.Space);
            Assert.True(Dialog.Open);
            Assert.Contains("Auberge de Namia. Une nuit : 20 Kimas.", Play.Screen);
            // The dialog frame is named in the screen text.
            Assert.Contains("[barredialoguebois]", Play.Screen);
            Play.Press(Key.Space);
            Assert.Contains("La porte au sud-est", Play.Screen);
            Play.Press(Key.Space);
            // A third Space past the last page closes it.
            Assert.False(Dialog.Open);
        }

        [Fact]
        public void TheTeleportTakesThePlayerToTheOtherMapThroughTheLoadingScreen()
        {
            using var game = new Play();
            game.LogIn();
            // Waits for the arrival lock to lift before moving.
            Assert.True(Play.Until(() => !Globals.preventEverything));
            // 30.5,-24.5 is the teleport spot in the Inn.
            Player.transform.position = new Vector3(30.5f, -24.5f, 0f);
            Play.Run(0.1f);
            Play.Press(Key.Space);
            Assert.True(Play.Until(LoadingShown), "no loading screen");
            Assert.True(Play.Until(() => Scenes.Current == Field && Player != null));
            Engine.Step(0.02f);
            // Arrival on the field at 24,-6 facing down; the way back from 24,-3.5 lands at
            // 30.5,-22.5 facing up.
            Assert.Equal(new Vector3(24f, -6f, 0f), At);
            Assert.Equal(Scenes.FieldMap, Globals.g_map);
            Assert.Equal("down", Movement.player_anim_direction);
            Assert.True(Play.Until(() => !LoadingShown() && !Globals.preventEverything), "the loading screen stayed up");

            Player.transform.position = new Vector3(24f, -3.5f, 0f);
            Play.Run(0.1f);
            Play.Press(Key.Space);
            Assert.True(Play.Until(() => Scenes.Current == Inn && Player != null));
            Engine.Step(0.02f);
            Assert.Equal(new Vector3(30.5f, -22.5f, 0f), At);
            Assert.Equal(Scenes.InnMap, Globals.g_map);
            Assert.Equal("up", Movement.player_anim_direction);
        }

        [Fact]
        public void SunShadowsFollowsTheClock()
        {
            using var game = Map(Field, 24f, -20f);
            Play.Run(0.1f);
            Assert.True(Shader.Globals.ContainsKey("_SunShadowTint"));
            var sun = (Vector4)Shader.Globals["_SunShadow"];
            // Repeats the expected curve: from minute 57 (3420 s) elapsed turns negative, so dawn
            // counts as before the hour; progress runs 0 to 1 over 2100 s. sun.x goes from 1.4 to
            // −1.4 and sun.y dips by a sine from 1.3 to 0.35; at 1050 s progress is 0.5, giving x
            // 0 and y 0.35.
            float elapsed = GameClock.SecondsIntoHour;
            if (elapsed >= 3420f) elapsed -= 3600f;
            float progress = Mathf.Clamp01(elapsed / 2100f);
            Assert.InRange(sun.x + Mathf.Lerp(-1.4f, 1.4f, progress), -0.02f, 0.02f);
            Assert.InRange(sun.y - Mathf.Lerp(1.3f, 0.35f, Mathf.Sin(progress * Mathf.PI)), -0.02f, 0.02f);
            // z is either 0 or the daylight value.
            Assert.True(sun.z == 0f || Math.Abs(sun.z - GameClock.Daylight) < 0.01f);
            Assert.Equal(GameClock.IsDay, OBVORIO.Time.isDay);
            Assert.Equal(GameClock.Daylight > 0f, GameClock.IsDay);
        }

        [Fact]
        public void DeathHidesTheBarsAndThePortalRevives()
        {
            using var game = new Play();
            game.LogIn();
            Globals.currentHP = 0;
            Play.Run(0.1f);
            Assert.False(Globals.alive);
            Assert.False(BarShown("HP"));
            Assert.False(GameObject.Find("/ShopKeeper").GetComponent<SpriteRenderer>().enabled);   // HideWhenDead
            var portal = GameObject.Find("/Map/RevivalPoint/Portal").GetComponent<SpriteRenderer>();
            Assert.True(portal.enabled);
            // The portal's frame changes within 0.1 s, so it is animating.
            string frame = portal.sprite.name;
            Play.Run(0.1f);
            Assert.NotEqual(frame, portal.sprite.name);

            // Stepping onto the revival point at 12.5,-25.5.
            Player.transform.position = new Vector3(12.5f, -25.5f, 0f);
            Play.Run(0.1f);
            Assert.True(Globals.alive);
            Assert.Equal(Globals.maxHP, Globals.currentHP);
            Assert.False(portal.enabled);
            Assert.True(BarShown("HP"));
            // Field 15 is current HP; waits until the full HP reaches the server.
            Assert.True(Play.Until(() => Saved(game, 15) == Globals.maxHP.ToString()), "the revival was not saved");
        }

        [Fact]
        public void ThePvpSwitchWorksOnlyInASafeZone()
        {
            using var game = Map(Inn, 24f, -20f);
            // In the Inn the switch turns on, shows the on icons and plays "select".
            Play.Press(Key.NumpadPlus);
            Assert.True(Pvp.On);
            Assert.Equal("pvp_on", GameObject.Find("pvp_ico").GetComponent<Image>().sprite.name);
            Assert.Equal("pvp_on_txt", GameObject.Find("pvp_ico_txt").GetComponent<Image>().sprite.name);
            Assert.Equal("select", AudioSource.Heard.Last());
            Play.Press(Key.NumpadPlus);
            Assert.False(Pvp.On);
            Assert.Equal("pvp_off", GameObject.Find("pvp_ico").GetComponent<Image>().sprite.name);
            game.Dispose();

            using var field = Map(Field, 24f, -20f);
            Play.Press(Key.NumpadPlus);
            // On the field it refuses, with the error sound.
            Assert.False(Pvp.On);
            Assert.Equal("error", AudioSource.Heard.Last());
        }

        [Fact]
        public void DebugKeysGiveExperienceKimasAndAttack()
        {
            using var game = new Play();
            game.LogIn();
            Globals.debug = true;
            Play.Press(Key.F8);
            // Each F8 gives 50 experience and 10 kimas: 120 → 170 and 250 → 260.
            Assert.Equal(170, Globals.exp);
            Assert.Equal(260, Globals.kimas);
            Assert.Contains("+10 Kimas", Chat.Log);
            for (int i = 0; i < 3; i++) Play.Press(Key.F8);
            // 120 + 200 passes the 300 that level 3 asks.
            Assert.Equal(4, Globals.level);
            // Three more presses reach 320; 320 − 300 leaves 20 at level 4, whose requirement is 4
            // × 100 = 400, and kimas reach 260 + 30 = 290.
            Assert.Equal(20, Globals.exp);
            Assert.Equal(400, Globals.requiredExp);
            // Max HP and MP are recomputed for the new level.
            Assert.Equal(Combat.MaxHp(4, Globals.stat_vit + Globals.gear_vit), Globals.maxHP);
            Assert.Equal(Combat.MaxMp(4, Globals.stat_mag + Globals.gear_mag), Globals.maxMP);
            // Field 2 is the level and field 3 the kimas.
            Assert.True(Play.Until(() => Saved(game, 2) == "4" && Saved(game, 3) == "290"), "not saved");
            Play.Press(Key.F5);
            Play.Press(Key.F6);
            // F5 then F6 leave the attack bonus at 16.
            Assert.Equal(16, Combat.DebugAtkBonus);
        }

        [Fact]
        public void TheScenePiecesRunByThemselves()
        {
            using var game = Map(Inn, 26.5f, -17.85f);
            // The fireplace: frame 1 of four after 0.2 s, top and bottom together.
            var top = GameObject.Find("/Map/Foyer/Top").GetComponent<SpriteRenderer>();
            var bottom = GameObject.Find("/Map/Foyer/Bottom").GetComponent<SpriteRenderer>();
            Play.Until(() => top.sprite != null && top.sprite.name == "Interieure 1_123", 5);
            Play.Run(0.2f);
            // After 0.2 s both halves move to the next frame together.
            Assert.Equal("Interieure 1_153", top.sprite.name);
            Assert.Equal("Interieure 1_154", bottom.sprite.name);
            // The barrel is over the player while he stands above it, under him once he is below it.
            var barrel = GameObject.Find("/Map/Tonneau").GetComponent<SpriteRenderer>();
            // Standing at -17.85, above the barrel, gives it order 5; at -21, below it, 3.
            Assert.Equal(5, barrel.sortingOrder);
            Player.transform.position = new Vector3(26.5f, -21f, 0f);
            Play.Run(0.1f);
            Assert.Equal(3, barrel.sortingOrder);
            // GroupAlpha hands the layers' orders out again top first, on one shared material.
            string[] topFirst = { "Weapon", "Head", "Hairstyle", "Body", "Skeleton" };
            for (int i = 0; i < topFirst.Length; i++)
                Assert.Equal(i + 1, Player.transform.Find(topFirst[i]).GetComponent<SpriteRenderer>().sortingOrder);
            var material = Player.transform.Find("Body").GetComponent<SpriteRenderer>().sharedMaterial;
            Assert.Same(material, Player.transform.Find("Head").GetComponent<SpriteRenderer>().sharedMaterial);
            // The shared material carries a stencil reference of at least 1.
            Assert.True(material.GetFloat("_StencilRef") >= 1f);
            game.Dispose();

            // The stream scrolls 16 px a second over a 32 px tile, to the right: -0.5 a second, wrapped.
            using var field = Map(Field, 24f, -20f);
            var strip = GameObject.Find("/Map/Ruisseau").GetComponent<SpriteRenderer>();
            float before = strip.sharedMaterial.GetFloat("_ScrollOffset");
            Play.Run(0.5f);
            float after = strip.sharedMaterial.GetFloat("_ScrollOffset");
            // 0.5 s at −0.5 a second is −0.25, which wrapped into 0..1 is +0.75.
            Assert.Equal((before + 0.75f) % 1f, after, 2);
            // The strip is 6 tiles of 1 unit wide.
            Assert.Equal(6f * 1f, strip.size.x, 2);
        }

        [Fact]
        public void NotesGoRoundSixVoicesAndANullClipPlaysNothing()
        {
            using var game = new Play(Inn);
            var notes = Scenes.Make("Notes").AddComponent<NotePlayer>();
            AudioSource.Heard.Clear();
            // A null clip adds no voice and plays nothing.
            notes.Play(null, 2f);
            Assert.Empty(notes.GetComponents<AudioSource>());
            Assert.Empty(AudioSource.Heard);
            var clip = Resources.Load<AudioClip>("Musics/ctf");
            // Seven notes at pitches 1.0 to 1.6 on six voices: the seventh, 1.6, reuses voice 0,
            // while voices 1 and 5 keep 1.1 and 1.5.
            for (int i = 0; i < 7; i++) notes.Play(clip, 1f + i / 10f);
            var voices = notes.GetComponents<AudioSource>();
            Assert.Equal(6, voices.Length);
            Assert.Equal(7, AudioSource.Heard.Count);
            Assert.Equal(1.6f, voices[0].pitch, 3);              // the seventh note, on the first voice
            Assert.Equal(1.1f, voices[1].pitch, 3);
            Assert.Equal(1.5f, voices[5].pitch, 3);
        }

        // ----- the rules -----------------------------------------------------------------

        [Fact]
        public void FacingFollowsTheFirstKeyAndOppositeKeysCancel()
        {
            using var game = Map(Inn, 24f, -25f);
            // Up goes down a step before right, so up keeps the facing while both are held.
            Engine.KeyDown(Key.UpArrow); Engine.Step(0.02f);
            Engine.KeyDown(Key.RightArrow); Play.Run(0.2f);
            Assert.Equal("up", Movement.player_anim_direction);
            Engine.KeyUp(Key.UpArrow); Play.Run(0.1f);
            Assert.Equal("right", Movement.player_anim_direction);
            Engine.KeyDown(Key.LeftArrow); Play.Run(0.04f);
            // 0.04 s after left joins right, the spot is recorded.
            Vector3 was = At;
            Play.Run(0.3f);
            Assert.Equal(was, At);                               // right and left together: still
            Engine.KeyUp(Key.LeftArrow); Engine.KeyUp(Key.RightArrow); Play.Run(0.1f);
        }

        [Fact]
        public void ChatRecallsCutsAndDropsLines()
        {
            using var game = Map(Inn, 24f, -20f);
            Chatted("un");
            Chatted("deux");
            int lines = Chat.Log.Count;
            Play.Press(Key.Enter);
            Play.Press(Key.UpArrow);
            Assert.Equal("deux", Chat.Draft);
            Play.Press(Key.UpArrow);
            Assert.Equal("un", Chat.Draft);
            Play.Press(Key.DownArrow);
            Assert.Equal("deux", Chat.Draft);
            Play.Press(Key.DownArrow);
            Assert.Equal("", Chat.Draft);
            Play.Press(Key.Enter);                               // an empty line sends nothing
            Assert.Equal(lines, Chat.Log.Count);
            Assert.False(Chat.Typing);

            Play.Press(Key.Enter);
            // Set directly to 150 characters, past the typing path; sending keeps the first 100.
            Chat.Draft = new string('a', 150);                   // a recalled or pasted line
            Play.Press(Key.Enter);
            Assert.Equal(Globals.nickname + ": " + new string('a', 100), LastLog);

            Play.Press(Key.Enter);
            Play.Type("abc");
            Play.Press(Key.Backspace);
            Assert.Equal("ab", Chat.Draft);
            Play.Type("cdefgh");
            Play.Hold(Key.Backspace, 0.6f);                      // one, then after 0.36 s every 0.055 s
            // From 8 letters: one goes on the press, then repeats from 0.36 s every 0.055 s take
            // four or five more in the remaining 0.24 s, leaving 2 or 3; the range allows for
            // frame timing.
            Assert.InRange(Chat.Draft.Length, 1, 4);
            Play.Press(Key.Escape);
            Assert.False(Chat.Typing);
            Assert.False(MainMenu.Open);                         // the Escape was the chat's

            // Six extra lines give PageUp and PageDown something to move across.
            for (int i = 0; i < 6; i++) Chat.Add("ligne " + i);
            Play.Press(Key.F1);
            // end is the open log's scroll position; each page key moves it one line.
            int end = Chat.Scroll;
            Play.Press(Key.PageUp);
            Assert.Equal(end - 1, Chat.Scroll);
            Play.Press(Key.PageDown);
            Assert.Equal(end, Chat.Scroll);
        }

        [Fact]
        public void ChatCommandsCheckTheirNumbers()
        {
            using var game = Map(Inn, 24f, -20f);
            // Runs a command directly and returns the last log line.
            string Said(string line) { ChatCommands.Run(line); return LastLog; }
            Assert.Equal("Coiffure 12.", Said("/hair 12"));
            Assert.Equal("Ce numéro n'existe pas.", Said("/hair 59"));
            Assert.Equal("Ce numéro n'existe pas.", Said("/hair 0"));
            Assert.Equal("Ce numéro n'existe pas.", Said("/skin abc"));
            Assert.Equal("Tenue 103.", Said("/skin 103"));
            Assert.Equal("Sans chapeau.", Said("/hat 0"));
            // hat 0 means none; -1 is refused.
            Assert.Equal("Ce numéro n'existe pas.", Said("/hat -1"));
            Assert.Equal("Usage: /invite nom", Said("/invite"));
            Assert.Equal("Les groupes n'existent que dans Reborn.", Said("/guild"));
            Assert.Equal("Commande inconnue : /nope", Said("/nope"));
            // Run returns false for plain text, which is left to the chat.
            Assert.False(ChatCommands.Run("bonjour"));
            int before = Chat.Log.Count;
            ChatCommands.Run("/help");
            // /help writes five lines and opens the log.
            Assert.Equal(before + 5, Chat.Log.Count);
            Assert.True(Chat.LogOpen);
            ChatCommands.Run("/clear");
            Assert.Empty(Chat.Log);
        }

        [Fact]
        public void DialogLocksMovementAndTheMenuAndIgnoresFacingAway()
        {
            using var game = Map(Inn, 20f, -17.85f);
            Play.Hold(Key.LeftArrow, 0.4f);
            Play.Hold(Key.UpArrow, 0.04f);                        // still in reach, now facing up
            Play.Press(Key.Space);
            // Facing up, away from the post, Space opens nothing even within reach.
            Assert.False(Dialog.Open);
            Play.Hold(Key.LeftArrow, 0.1f);
            Play.Press(Key.Space);
            Assert.True(Dialog.Open);
            Vector3 was = At;
            // While the dialog is open the arrows do not move the player.
            Play.Hold(Key.DownArrow, 0.3f);
            Assert.Equal(was, At);
            Play.Press(Key.Escape);                              // next page, not the menu
            Assert.True(Dialog.Open);
            Assert.False(MainMenu.Open);
            // X closes it.
            Play.Press(Key.X);
            Assert.False(Dialog.Open);
        }

        [Fact]
        public void BarsAreSizedFromGlobalsAndEmptyMpHidesOnlyItsBar()
        {
            using var game = Map(Inn, 24f, -20f);
            Globals.currentMP = 20; Globals.maxMP = 80;
            Globals.currentHP = 90; Globals.maxHP = 60;
            Play.Run(0.1f);
            // 20 of 80 MP: the expected 23 fits a full width of 91, as 91 × 0.25 = 22.75 rounds to
            // 23.
            Assert.Equal(23f, BarWidth("MP"));
            Assert.Equal(91f, BarWidth("HP"));                   // clamped to max
            // Current HP is cut back to the max.
            Assert.Equal(60, Globals.currentHP);
            Globals.currentMP = 0;
            Play.Run(0.1f);
            // Empty MP hides only the MP bar; the player stays alive.
            Assert.False(BarShown("MP"));
            Assert.True(Globals.alive);
        }

        [Fact]
        public void RegenGivesAPointEveryTwoSecondsInASafeZoneOnly()
        {
            using var game = Map(Inn, 24f, -20f);
            Globals.maxHP = 62; Globals.currentHP = 50;
            Play.Run(1.9f);
            // No point at 1.9 s, one at 2.1 s and the next at 4.1 s.
            Assert.Equal(50, Globals.currentHP);
            Play.Run(0.2f);
            Assert.Equal(51, Globals.currentHP);
            Play.Run(2f);
            Assert.Equal(52, Globals.currentHP);
            Globals.currentHP = 0;                               // down: nothing comes back
            Play.Run(2.5f);
            Assert.Equal(0, Globals.currentHP);
            game.Dispose();

            using var field = Map(Field, 24f, -20f);
            Globals.maxHP = 62; Globals.currentHP = 50;
            Play.Run(2.5f);
            // No regen on the field.
            Assert.Equal(50, Globals.currentHP);
        }

        [Fact]
        public void PvpIsRefusedWhileForcedAndRestoredOnce()
        {
            using var game = Map(Inn, 24f, -20f);
            // Forced refuses the switch with the error sound and On stays false, while the icon is
            // expected as "pvp_on".
            Pvp.Forced = true;
            Play.Press(Key.NumpadPlus);
            Assert.False(Pvp.On);
            Assert.Equal("error", AudioSource.Heard.Last());
            Assert.Equal("pvp_on", GameObject.Find("pvp_ico").GetComponent<Image>().sprite.name);
            Pvp.Forced = false;
            Play.Press(Key.Enter);                               // typing: the key does nothing
            Play.Press(Key.NumpadPlus);
            Assert.False(Pvp.On);
            // Escape closes the open chat.
            Play.Press(Key.Escape);
        }

        [Fact]
        public void TheSavedPvpSwitchComesBackOnceWithTheCharacter()
        {
            using var game = new Play();
            using var http = new System.Net.Http.HttpClient();
            var form = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { ["nickname"] = "Aria", ["password"] = "aria123" });
            // A separate client logs in to get the uid and saves pvp=1 on the character before the
            // game logs in.
            var uid = http.PostAsync(game.Server.Address + "/events/game/classic/login/", form).Result.Content.ReadAsStringAsync().Result.Substring(2);
            http.GetStringAsync(game.Server.Address + "/events/game/classic/saveCharacterData/?data=1&uid=" + uid + "&pvp=1").Wait();
            game.LogIn();
            Assert.True(Pvp.On);
            // The saved value comes back once: a later Restore(false) leaves the switch on.
            Pvp.Restore(false);
            Assert.True(Pvp.On);
        }

        [Fact]
        public void ALevelAsksAHundredExperiencePerLevelAndBigGainsPassSeveral()
        {
            using var game = Map(Inn, 24f, -20f);
            // Required(n) is 100 × n.
            Assert.Equal(100, Experience.Required(1));
            Assert.Equal(300, Experience.Required(3));
            Globals.level = 1; Globals.exp = 0;
            // 350 from level 1: 100 passes level 1 and 200 level 2, leaving 50 at level 3, which
            // asks 300.
            UnityEngine.Object.FindFirstObjectByType<Experience>().AddXP(350);
            Assert.Equal(3, Globals.level);                      // 100 for level 1, 200 for level 2
            Assert.Equal(50, Globals.exp);
            Assert.Equal(300, Globals.requiredExp);
            Assert.Equal("Niveau 3 !", LastLog);
        }

        [Fact]
        public void TheDayRisesFromMinute57AndIsOverByHalfPast()
        {
            // The values fit a ramp from 0 at minute 57 to 0.25 on the hour (at minute 58, 0.25/3
            // = 1/12), full daylight from 540 s through 1050 s, then 0.5 at 1440 s and 0 by 1800
            // s.
            Assert.Equal(0.25f, GameClock.DaylightAt(0f), 3);    // the top of every hour
            Assert.Equal(0f, GameClock.DaylightAt(1800f), 3);    // half past
            Assert.Equal(0f, GameClock.DaylightAt(45 * 60f), 3); // night
            Assert.Equal(0f, GameClock.DaylightAt(57 * 60f), 3); // dawn starts
            Assert.Equal(1f / 12f, GameClock.DaylightAt(58 * 60f), 3);
            Assert.Equal(1f, GameClock.DaylightAt(540f), 3);
            Assert.Equal(1f, GameClock.DaylightAt(1050f), 3);    // noon, 17:30
            Assert.Equal(0.5f, GameClock.DaylightAt(1440f), 3);
            // SecondsIntoHour stays within one hour.
            Assert.InRange(GameClock.SecondsIntoHour, 0f, 3600f);
        }
    }
}
