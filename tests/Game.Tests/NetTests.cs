// Playing together: this client against the server stand-in, with the second player driven
// straight through /v2/sync.php (the scripts keep one player's state in statics); then the rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Xunit;

namespace Game.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Bare map names, as the sync form, the server data and Globals.g_map use them; Two adds
        /// the "Scenes/World/" prefix only when it boots the scene.
        /// </summary>
        const string Inn = Scenes.InnMap, Field = Scenes.FieldMap;
        /// <summary>
        /// One client shared by every Post; it reads GAME_SERVER on each call, so it follows
        /// whichever server the current Two started.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>Aria on a map booted directly, Novice as the other player; dropped props and dead enemies come back after 1 s.</summary>
        sealed class Two : IDisposable
        {
            public readonly GameServer.Server Server;
            public readonly Play Game;
            /// <summary>
            /// Uids of the two accounts, each taken from its login reply minus the first two
            /// characters.
            /// </summary>
            public readonly string Me, Him;
            /// <summary>
            /// The other player's current form fields: Sync overwrites the keys it is given and
            /// resends all of them, so settings such as pvp, crate or map stay in force across
            /// calls until set again.
            /// </summary>
            public readonly Dictionary<string, string> His = new Dictionary<string, string>();

            /// <summary>
            /// x, y and dir place our player after the scene starts; himFirst posts his first sync
            /// before our client runs, so he is on the map first, which the off-host test needs to
            /// keep our client from being host.
            /// </summary>
            public Two(string map, float x, float y, string dir = "down", bool himFirst = false)
            {
                // Works on a copy of data.json with prop return set to 1 s and every enemy's
                // respawn to 1, so the return and revival checks finish within their waits.
                var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
                data["sync"]["returnSeconds"] = 1;
                // The empty-array fallback lets maps without an enemies list pass through the
                // loop.
                foreach (var m in data["sync"]["maps"].AsObject())
                    foreach (var e in m.Value["enemies"]?.AsArray() ?? new JsonArray()) e["respawn"] = 1;
                var file = Path.GetTempFileName();
                File.WriteAllText(file, data.ToJsonString());
                Server = GameServer.Server.Start(0, file);
                // Post and the booted client both read the server address from this variable, so
                // it is set before the scene boots and before the logins.
                Environment.SetEnvironmentVariable("GAME_SERVER", Server.Address);
                Game = new Play("Scenes/World/" + map, false);
                Me = Post("/events/game/classic/login/", "nickname", "Aria", "password", "aria123").Substring(2);
                Him = Post("/events/game/classic/login/", "nickname", "Novice", "password", "novice123").Substring(2);
                // Chunk(2) pairs the flat list into key and value; he starts alive at 0,0 facing
                // down on the same map.
                foreach (var kv in new[] { "uid", Him, "map", map, "alive", "1", "dir", "down", "x", "0", "y", "0" }.Chunk(2)) His[kv[0]] = kv[1];
                if (himFirst) Sync();
                // Set before the first frame so the client's sync runs as Aria on this map.
                Globals.uid = Me; Globals.nickname = "Aria"; Globals.g_map = map;
                Engine.Step(0.02f);                                                         // Start places him first
                Put(x, y, dir);
                // Waits for the first sync reply, seen as the prop list filling, so every test
                // starts with server state in hand.
                Assert.True(Play.Until(() => NetSync.instance.Props.Count > 0), "no sync reply");
            }

            /// <summary>One request of the other player; his state stays as last set.</summary>
            public NetSync.Reply Sync(params string[] kv)
            {
                // act is the one key not kept: it goes out once and the next call sends it empty,
                // so an action is not repeated by a later sync.
                var act = "";
                foreach (var p in kv.Chunk(2)) { if (p[0] == "act") act = p[1]; else His[p[0]] = p[1]; }
                // Flattens all kept fields back into pairs, appends act last, and reads the reply
                // with the same Reply type the client uses.
                var form = His.SelectMany(p => new[] { p.Key, p.Value }).Concat(new[] { "act", act }).ToArray();
                return JsonUtility.FromJson<NetSync.Reply>(Post("/v2/sync.php", form));
            }

            public void Dispose() { Game.Dispose(); Server.Stop(); }
        }

        /// <summary>
        /// Posts key/value pairs as a form and blocks on the reply text; the address is read per
        /// call, so a test that points GAME_SERVER elsewhere sends these requests there too.
        /// </summary>
        static string Post(string path, params string[] kv)
        {
            var form = new FormUrlEncodedContent(kv.Chunk(2).Select(p => new KeyValuePair<string, string>(p[0], p[1])));
            return http.PostAsync(Environment.GetEnvironmentVariable("GAME_SERVER") + path, form).Result.Content.ReadAsStringAsync().Result;
        }

        static GameObject Player => GameObject.Find("/Player");
        /// <summary>
        /// Searches root objects only, by exact name, and gives null when none match; the waits
        /// below rely on that null to see absence.
        /// </summary>
        static T Find<T>(string name) where T : Component => Engine.Roots.FirstOrDefault(g => g.name == name)?.GetComponent<T>();
        /// <summary>
        /// The other player's object is named after his nickname; null until the client has placed
        /// him and again once it has removed him.
        /// </summary>
        static RemotePlayerV2 Novice => Find<RemotePlayerV2>("Remote Novice");
        /// <summary>
        /// First throws when no prop with that id was sent.
        /// </summary>
        static NetProp Prop(string id) => NetSync.instance.Props.First(p => p.id == id);
        /// <summary>
        /// Counts roots whose names start with the prefix, such as the "Damage " popups and
        /// "DeathPuff" effects.
        /// </summary>
        static int Count(string prefix) => Engine.Roots.Count(g => g.name.StartsWith(prefix));
        static string F(float v) => Functions.Num(v);

        /// <summary>
        /// Moves our player directly and sets the facing, then runs 0.1 s so the next frames, the
        /// next sync and any reach check see the new spot.
        /// </summary>
        static void Put(float x, float y, string dir)
        {
            Player.transform.position = new Vector3(x, y, 0f);
            Movement.player_anim_direction = dir;
            Play.Run(0.1f);
        }

        /// <summary>
        /// Passes 10 as the limit to Play.Until for waits that cross a server round trip.
        /// </summary>
        static bool Seen(Func<bool> done) => Play.Until(done, 10);

        // ----- the jobs ------------------------------------------------------------------

        [Fact]
        public void OtherPlayersAppearWalkTalkAndGo()
        {
            using var two = new Two(Inn, 21.5f, -17.85f);
            // One sync carries his spot, his look and a first chat line numbered 1.
            two.Sync("x", "24", "y", "-15", "dir", "left", "walk", "1", "race", "Humain-Homme", "body", "27", "hair", "2", "weapon", "1",
                "chat", "Salut", "chatSeq", "1");
            Assert.True(Seen(() => Novice != null), "the other never appeared");
            var setup = Novice.GetComponent<OtherPlayerSetup>();
            Assert.Equal("left", setup.g_pos_dir);
            Assert.Equal("Humain-Homme", setup.race);
            Assert.Equal(27, setup.skin_body);
            Assert.True(Seen(() => Novice.transform.position == new Vector3(24f, -15f, 0f)));
            Play.Run(0.1f);
            Assert.Equal(3, Novice.GetComponent<SortingGroup>().sortingOrder);           // further up: behind
            string[] layers = { "Skeleton", "Body", "Hairstyle", "Head", "Weapon" };           // his layers stand as the player's
            Assert.Equal(layers.Select(l => Player.transform.Find(l).GetComponent<SpriteRenderer>().sortingOrder),
                layers.Select(l => Novice.transform.Find(l).GetComponent<SpriteRenderer>().sortingOrder));
            Assert.Contains(Engine.Roots.SelectMany(g => g.GetComponentsInChildren<TMPro.TextMeshProUGUI>()), t => t.text == "Novice");

            two.Sync("x", "23", "y", "-19", "chat", "Bonjour !", "chatSeq", "2");
            Assert.True(Seen(() => Chat.Log.Contains("Novice: Bonjour !")));
            Assert.NotNull(Novice.GetComponent<ChatBubble>());
            Assert.DoesNotContain("Novice: Salut", Chat.Log);                               // older than his arrival
            // His dir is still "left" from the first sync, so his weapon is expected at the
            // left-facing attack offset.
            two.Sync("attack", "3");
            Assert.True(Seen(() => Novice.transform.Find("Weapon").localPosition == Charset.AttackWeaponOffset("left")));
            Assert.DoesNotContain(two.Game.Log, l => l.Contains("Exception"));
            Assert.True(Seen(() => Novice.GetComponent<SortingGroup>().sortingOrder == 5)); // further down: in front

            // Raising Chat.Seq marks MyLine as a new line for our next request; the wait passes
            // once his reply lists our chat.
            Chat.Seq++; Chat.MyLine = "Coucou";
            Assert.True(Seen(() => Player.GetComponent<ChatBubble>() != null && two.Sync().players[0].chat == "Coucou"));

            // He changes map: gone after NetConfig.RemoteMissLimit replies without him, not before.
            two.Sync("map", Field);
            // The component is kept here because Novice searches again and turns null when he is
            // removed; Missed is then read from this kept object.
            var gone = Novice;
            // Missed at 1 after the first reply without him, while he is still there, shows he is
            // not dropped on the first miss.
            Assert.True(Seen(() => gone.Missed == 1));
            Assert.True(gone != null);
            Assert.True(Seen(() => Novice == null));
            Assert.Equal(NetConfig.RemoteMissLimit, gone.Missed);
        }

        [Fact]
        public void TheHostsNpcWandersInItsLeashAndHoldsStillForTheSpeaker()
        {
            using var two = new Two(Inn, 21.5f, -17.85f);
            // Without himFirst our client reaches the map first, so it is host and drives the NPC.
            Assert.True(NetSync.instance.IsHost);
            var npc = Find<NetNpc>("Npc npc_mirabelle");
            Assert.Equal("Mirabelle", npc.npcName);
            // The point the leash distance is measured from.
            var home = new Vector2(24f, -22f);
            float far = 0f;
            // 40 runs of 0.5 s give 20 s of wandering; far keeps the largest distance from home
            // seen at those samples.
            for (int i = 0; i < 40; i++) { Play.Run(0.5f); far = Mathf.Max(far, Vector2.Distance(npc.transform.position, home)); }
            Assert.InRange(far, 0.5f, npc.leash + 1f);                                      // one step may sit past the edge
            // The server's copy of the NPC comes from the host's reports, so its x matches the
            // local one within 0.2.
            var told = two.Sync().npcs[0];
            Assert.Equal(npc.transform.position.x, told.x, 0.2f);                            // as of the last report

            // Facing it from below (the crate sits above its walk), Space shows its lines; it holds still,
            // turned to the speaker, on both ends.
            Put(npc.transform.position.x, npc.transform.position.y - 0.8f, "up");
            Play.Press(Key.Space);
            Assert.True(Dialog.Open);
            var at = npc.transform.position;
            // 8 s with the dialog open: the NPC must not move and must face down toward the
            // speaker below it, both locally through Report and on the server.
            Play.Run(8f);
            Assert.Equal(at, npc.transform.position);
            Assert.Equal("down", npc.Report().dir);
            Assert.Equal("down", two.Sync().npcs[0].dir);
            Dialog.Close();

            // The other player talks to it: the host holds it and turns it to him.
            two.Sync("x", F(at.x + 0.8f), "y", F(at.y), "talk", "npc_mirabelle");
            // 1 s lets the host take in his talk before the position is sampled.
            Play.Run(1f);
            at = npc.transform.position;
            Play.Run(8f);
            Assert.Equal(at, npc.transform.position);
            Assert.Equal("right", npc.Report().dir);
        }

        [Fact]
        public void OffTheHostTheNpcFollowsReportsUntilTheHostLeaves()
        {
            // himFirst makes him the host, so our client only follows his reports.
            using var two = new Two(Inn, 21.5f, -17.85f, himFirst: true);
            Assert.False(NetSync.instance.IsHost);
            var npc = Find<NetNpc>("Npc npc_mirabelle");
            // The npcs field carries a host report as "id,x,y,dir".
            two.Sync("npcs", "npc_mirabelle,24.5,-22,left");
            Assert.True(Seen(() => (Vector2)npc.transform.position == new Vector2(24.5f, -22f)));
            // 6 s without reports: the NPC must stay where the last one put it.
            Play.Run(6f);
            Assert.Equal(new Vector2(24.5f, -22f), (Vector2)npc.transform.position);         // no wandering of its own
            two.Sync("map", Field);                                                         // the host leaves: the next one there takes over
            Assert.True(Seen(() => NetSync.instance.IsHost));
        }

        [Fact]
        public void ASwingHurtsTheEnemyOnceItChasesAndHurtsAndDiesAndComesBack()
        {
            using var two = new Two(Field, 26f, -8.7f);
            var slime = Find<NetEnemy>("Enemy slime_1");
            Assert.Equal(40, slime.hp);
            // stat_luck is a global, so a later hit in this test also rolls with it at 0.
            Globals.stat_luck = 0;                                                          // no crit: one known blow
            Play.Press(Key.E);
            Play.Run(0.5f);
            Assert.Equal(1, Count("Damage "));                                              // five live frames, one hit
            var hurt = two.Sync().enemies[0];
            // The server's hp is 40 less the damage the swing dealt, and the hit sets the enemy
            // chasing our uid.
            Assert.Equal(40 - Combat.LastDamage, hurt.hp);
            Assert.Equal("chase", hurt.state);
            Assert.Equal(two.Me, hurt.aggro);

            // It comes at him and touching him hurts: defence applied, a second of blinking, the wound saved.
            Assert.True(Seen(() => Globals.currentHP < Globals.maxHP));
            Assert.True(Player.GetComponent<PlayerDamage>().Invulnerable);
            // Upper bound from the expected formula 20·20/(20+defence) plus 3 of slack; at a
            // defence of 5 that is 400/25 + 3 = 19.
            Assert.InRange(Globals.maxHP - Globals.currentHP, 1, 20 * 20 / (20 + Combat.MyDefense()) + 3);
            // Field 15 of the saved character holds current HP; the wait passes once the wound has
            // been saved on the server.
            Assert.True(Seen(() => two.Server.AccountOf(two.Me).Character[15] == Globals.currentHP.ToString()));
            // hurtSeq counts the wounds reported to others; one contact so far.
            Assert.Equal(1, two.Sync().players[0].hurtSeq);

            // A bonus of 500 makes the next blow lethal.
            Combat.DebugAtkBonus = 500;
            int exp = Globals.exp;
            // 1.3 above it and facing down puts the enemy in reach in front.
            Put(slime.transform.position.x, slime.transform.position.y + 1.3f, "down");
            Play.Press(Key.E);
            Play.Run(0.1f);
            Assert.True(slime.IsDead);
            Assert.Equal(1, Count("DeathPuff"));
            // The kill is expected to give 25 experience.
            Assert.Equal(exp + 25, Globals.exp);
            Assert.Equal("dead", two.Sync().enemies[0].state);
            Assert.True(Seen(() => !slime.IsDead && slime.hp == 40));                       // the server brings it back
        }

        [Fact]
        public void PvpHurtsOnlyWithBothSwitchesOnOutsideASafeZone()
        {
            using var two = new Two(Field, 22f, -8.7f);
            // He stands 1.3 below us, in front since Two faces us down by default, with his switch
            // on.
            two.Sync("x", "22", "y", "-10", "pvp", "1");
            // Waits until his switch and spot have reached our client, so the swing below is aimed
            // at him.
            Assert.True(Seen(() => Novice != null && Novice.Pvp && Novice.transform.position.y == -10f));
            Play.Press(Key.E);
            Play.Run(0.5f);
            Assert.Empty(two.Sync().hurts);                                                 // his switch on, ours off

            Pvp.On = true;
            // 0.2 s lets our switch reach the server before the swing.
            Play.Run(0.2f);
            Play.Press(Key.E);
            var hurts = new List<NetSync.Hurt>();
            bool swung = false;                                                             // the swing is seen too
            // Hurts are gathered over several replies, since one reply need not carry them; the
            // swing flag also checks that our attack was reported to him.
            Assert.True(Seen(() => { var r = two.Sync(); hurts.AddRange(r.hurts); swung |= r.players[0].attack >= 0; return swung && hurts.Count > 0; }));
            Play.Run(0.5f);
            // One more reply after 0.5 s, so Single fails if the same swing was reported twice.
            hurts.AddRange(two.Sync().hurts);
            var hit = hurts.Single();
            Assert.Equal(two.Me, hit.from);
            Assert.Equal(Combat.LastDamage, hit.dmg);

            int hp = Globals.currentHP;
            // phit:uid:7 is his hit on us for 7.
            two.Sync("act", "phit:" + two.Me + ":7");
            Assert.True(Seen(() => Globals.currentHP == hp - 7));
            // 1.2 s is past the one-second guard that the PlayerDamage test checks, so the second
            // hit is refused only because his switch is off.
            Play.Run(1.2f);
            two.Sync("pvp", "0", "act", "phit:" + two.Me + ":7");
            Play.Run(1f);
            Assert.Equal(hp - 7, Globals.currentHP);
        }

        [Fact]
        public void NoPvpInASafeZone()
        {
            // The Inn is a safe zone.
            using var two = new Two(Inn, 22f, -18f);
            Pvp.On = true;
            // Both switches are on and he is 1.3 below us, in reach of the swing.
            two.Sync("x", "22", "y", "-19.3", "pvp", "1");
            Assert.True(Seen(() => Novice != null && Novice.transform.position.y == -19.3f));
            Play.Press(Key.E);
            Play.Run(0.5f);
            Assert.Empty(two.Sync().hurts);
            int hp = Globals.currentHP;
            two.Sync("act", "phit:" + two.Me + ":7");
            Play.Run(0.5f);
            Assert.Equal(hp, Globals.currentHP);
        }

        [Fact]
        public void PropsAreCarriedPutDownSentHomeAndDoorsOpenForAll()
        {
            // At 22.8 facing right, the crate is the prop in front.
            using var two = new Two(Inn, 22.8f, -19.5f, "right");
            var crate = Prop("crate_inn");
            Play.Press(Key.Space);
            // The wait needs both the local carry and the server prop's holder.
            Assert.True(Seen(() => Carry.HeldId == "crate_inn" && crate.heldBy == two.Me));
            Play.Run(0.1f);
            // NetProp.Carried gives the held spot from the carrier's position and facing; the
            // crate sits exactly there.
            Assert.Equal((Vector3)NetProp.Carried(Player.transform.position, "right"), crate.transform.position);
            Assert.Equal(two.Me, two.Sync().props.First(p => p.id == "crate_inn").heldBy);
            Engine.KeyDown(Key.DownArrow);
            Play.Run(0.2f);
            // 6.6 is the walking speed; while carrying it is scaled by Carry.SpeedFactor, compared
            // to two decimals.
            Assert.Equal(6.6f * Carry.SpeedFactor, Player.GetComponent<Rigidbody2D>().linearVelocity.magnitude, 2);
            Engine.KeyUp(Key.DownArrow);
            Play.Run(0.1f);
            // Expects the crate at order 5 when not facing up and at 3 when facing up.
            Assert.Equal(3, crate.GetComponent<SortingGroup>().sortingOrder + (Movement.player_anim_direction == "up" ? 0 : -2));

            // The drop point is taken before Space, from the spot and facing left by the walk
            // down.
            var drop = NetProp.DropPoint(Player.transform.position, "down");
            Play.Press(Key.Space);
            Assert.True(Seen(() => !crate.Held && (Vector2)crate.transform.position == drop));
            var rest = two.Sync().props.First(p => p.id == "crate_inn");
            Assert.Equal(drop.x, rest.x, 3);
            // homeIn counts the seconds until it goes home, within the 1 s set in Two.
            Assert.InRange(rest.homeIn, 0, 1);
            bool flashed = false;
            // flashed records any frame where the crate's sprite alpha fell below 1 before it
            // reached its home at 23.5,-19.5.
            Assert.True(Play.Until(() => { flashed |= crate.GetComponentInChildren<SpriteRenderer>().color.a < 1f; return (Vector2)crate.transform.position == new Vector2(23.5f, -19.5f); }, 10));
            Assert.True(flashed, "no warning before it went home");

            var door = Prop("door_inn");
            // Below the door and facing down.
            Put(21.5f, -23.2f, "down");
            Play.Press(Key.Space);
            Assert.True(door.open);
            Assert.True(Seen(() => two.Sync().props.First(p => p.id == "door_inn").open == 1));
            // An open door's solid collider is off so players can pass.
            Assert.False(door.SolidCollider.enabled);
            Play.Run(0.3f);
            Play.Press(Key.Space);
            Assert.True(Seen(() => two.Sync().props.First(p => p.id == "door_inn").open == 0 && !door.open));

            // HP 0 means down: the door is expected tinted grey, and back to a full red channel at
            // HP 10.
            Globals.currentHP = 0;
            Play.Run(0.1f);
            Assert.True(door.GetComponentInChildren<SpriteRenderer>().color.r < 1f);          // grey while down
            Globals.currentHP = 10;
            Play.Run(0.1f);
            Assert.Equal(1f, door.GetComponentInChildren<SpriteRenderer>().color.r);
        }

        [Fact]
        public void ABoxedPlayerIsCarriedAndCarriesUsThroughATeleport()
        {
            using var two = new Two(Inn, 22f, -18f, "right");
            // crate 1 puts him in a box 0.7 to our right, in front of us.
            two.Sync("x", "22.7", "y", "-18", "crate", "1");
            Assert.True(Seen(() => Novice != null && Novice.GetComponent<CrateBody>()?.Boxed == true));
            Play.Run(0.3f);
            Play.Press(Key.Space);
            Assert.True(Seen(() => Carry.HeldPlayer == two.Him));
            var his = two.Sync();
            Assert.Equal(two.Me, his.heldBy);
            // carrierMap tells him which map his carrier is on.
            Assert.Equal(Inn, his.carrierMap);
            Play.Run(0.1f);
            // While held his object sits at our position.
            Assert.Equal(Player.transform.position, Novice.transform.position);
            Play.Press(Key.Space);
            Assert.True(Seen(() => !Carry.HoldingPlayer && two.Sync().heldBy == ""));

            // Now we are the crate, and he carries us off to the field.
            Crate.Active = true;
            Play.Run(0.2f);
            // He leaves his box and grabs us by uid with grabp.
            two.Sync("crate", "0", "act", "grabp:" + two.Me);
            Assert.True(Seen(() => CarriedBody.Carried && !Globals.canMove && !Globals.canAttack));
            // The arrows must not move us off him while movement is locked.
            Play.Hold(Key.LeftArrow, 0.3f);
            Assert.Equal(Novice.transform.position, Player.transform.position);
            // His change of map carries ours: our scene and g_map follow him to the field.
            two.Sync("map", Field, "x", "24", "y", "-6");
            Assert.True(Seen(() => Scenes.Current == "Scenes/World/" + Field && Globals.g_map == Field));
            Assert.True(Seen(() => Novice != null && Player.transform.position == Novice.transform.position));
            // dropp:uid lets us go and gives movement back.
            two.Sync("act", "dropp:" + two.Me);
            Assert.True(Seen(() => !CarriedBody.Carried && Globals.canMove));
        }

        [Fact]
        public void TheCharacterIsSavedOnPersistNowAndEveryPersistInterval()
        {
            using var two = new Two(Field, 20f, -12f, "left");
            Globals.kimas = 321; Globals.exp = 77; Globals.level = 4; Globals.currentHP = 33;
            // PersistNow saves at once, without waiting for the interval.
            NetSync.instance.PersistNow();
            Play.Run(0.1f);
            var saved = two.Server.AccountOf(two.Me).Character;
            // Fields 1 to 7 of the saved character: exp, level, kimas, map, x, y and facing; the
            // spot is the 20,-12 set through Two.
            Assert.Equal(new[] { "77", "4", "321", Field, "20", "-12", "left" }, saved.Skip(1).Take(7));
            Assert.Equal("33", saved[15]);
            Globals.kimas = 400;
            // Waiting past PersistInterval shows the periodic save picks up the changed kimas
            // without another PersistNow.
            Play.Run(NetConfig.PersistInterval + 0.5f);
            Assert.Equal("400", two.Server.AccountOf(two.Me).Character[3]);
        }

        // ----- the rules -----------------------------------------------------------------

        [Fact]
        public void CarryTakesTheNearestPropInFront()
        {
            using var two = new Two(Inn, 22f, -19.6f, "right");
            // One act can hold several actions split by "|": he picks the barrel up and sets it
            // down at 21,-19.5, behind us.
            two.Sync("act", "grab:barrel_inn|drop:barrel_inn:21:-19.5");                    // behind, and nearer than the crate
            Assert.True(Seen(() => (Vector2)Prop("barrel_inn").transform.position == new Vector2(21f, -19.5f)));
            // From 22.8 the barrel is 1.8 behind and the crate ahead; only the prop in front may
            // be taken.
            Put(22.8f, -19.6f, "right");
            Play.Press(Key.Space);
            Assert.True(Seen(() => Carry.HeldId == "crate_inn"));
        }

        [Fact]
        public void CarriedBodyLocksAndUnlocks()
        {
            using var two = new Two(Inn, 22f, -18f);
            // A non-empty carrier locks moving, attacking and items; an empty one gives all three
            // back.
            CarriedBody.Apply("someone", Inn, 0f, 0f);
            Assert.False(Globals.canMove || Globals.canAttack || Globals.canUseItem);
            CarriedBody.Apply("", "", 0f, 0f);
            Assert.True(Globals.canMove && Globals.canAttack && Globals.canUseItem);
        }

        [Fact]
        public void NetPropCarriesInFrontAndDropsAheadAndBelow()
        {
            // Carried left sits 0.5 aside and 0.1875 down; carried up sits 0.5 − 13/32 = 0.09375
            // above. A drop to the right lands 0.8 ahead and 0.6875 down, and a drop downward
            // 0.6875 + 0.8 = 1.4875 below, so drops land 0.8 ahead of a point 0.6875 under the
            // carrier.
            Assert.Equal(new Vector2(-0.5f, -0.1875f), NetProp.Carried(Vector2.zero, "left"));
            Assert.Equal(new Vector2(0f, 0.5f - 13f / 32f), NetProp.Carried(Vector2.zero, "up"));
            Assert.Equal(new Vector2(0.8f, -0.6875f), NetProp.DropPoint(Vector2.zero, "right"));
            Assert.Equal(new Vector2(0f, -1.4875f), NetProp.DropPoint(Vector2.zero, "down"));
        }

        [Fact]
        public void PlayerDamageIsInvulnerableForASecond()
        {
            using var two = new Two(Inn, 22f, -18f);
            var damage = Player.GetComponent<PlayerDamage>();
            int hp = Globals.currentHP;
            damage.Hit(5);
            // The second hit comes inside the guard and takes nothing.
            damage.Hit(5);
            Assert.Equal(hp - 5, Globals.currentHP);
            // 1.05 s is just past the one-second guard.
            Play.Run(1.05f);
            damage.Hit(5);
            Assert.Equal(hp - 10, Globals.currentHP);
            var body = Player;
            body.SetActive(false);                                   // hidden mid-blink
            body.SetActive(true);
            // Every body part's alpha must be back at 1 after reactivation, so no part stays
            // faded.
            Assert.All(SpriteFlash.BodyParts(body), r => Assert.Equal(1f, r.color.a));
        }
    }
}
