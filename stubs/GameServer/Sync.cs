// Stand-in for the game's server: /v2/sync.php, each map's shared state (players, props, NPCs, enemies, holds, hits).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		// Seconds of silence after which a player has left, and the default wait before a dropped prop goes home.
		const double SyncTimeout = 2, ReturnAfter = 20;

		class SyncPlayer
		{
			public string Uid, Nick, Map = "", HeldBy = "", Holding = "", HoldingPlayer = "";
			public Dictionary<string, string> S = new Dictionary<string, string>();
			public DateTime Seen, Arrived;
			public float X, Y;
			public JsonArray Hurts = new JsonArray();
			public string Get(string k) => S.TryGetValue(k, out var v) ? v : "";
			public int Int(string k) => int.TryParse(Get(k), out var v) ? v : 0;
		}
		class SyncProp { public string Id, Map, Type, Sprite, HeldBy = ""; public bool Carry, Open; public float HomeX, HomeY, X, Y; public DateTime? HomeAt; }
		class SyncNpc { public string Id, Map, Name, Dialog, Dir, HomeDir; public int Sprite; public float X, Y, HomeX, HomeY, Leash; }
		class SyncEnemy { public string Id, Map, Sheet, Dir = "down", State = "idle", Aggro = ""; public int Seq, Hp, MaxHp, Atk, Def, Exp; public float X, Y, HomeX, HomeY, Respawn; public DateTime RespawnAt; }

		readonly Dictionary<string, SyncPlayer> syncPlayers = new Dictionary<string, SyncPlayer>();
		readonly Dictionary<string, string> mapHosts = new Dictionary<string, string>();
		List<SyncProp> syncProps;
		List<SyncNpc> syncNpcs;
		List<SyncEnemy> syncEnemies;
		double returnAfter = ReturnAfter;

		static float Num(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0f;
		static float Num(JsonNode n, float or = 0f) => n == null ? or : (float)n;

		// The maps' NPCs, props and enemies, from the "sync" key of the data file.
		void SyncSeed()
		{
			if (syncProps != null) return;
			syncProps = new List<SyncProp>(); syncNpcs = new List<SyncNpc>(); syncEnemies = new List<SyncEnemy>();
			var sync = Data["sync"];
			if (sync == null) return;
			if (sync["returnSeconds"] != null) returnAfter = (double)sync["returnSeconds"];
			foreach (var m in sync["maps"].AsObject()) {
				foreach (var n in m.Value["npcs"]?.AsArray() ?? new JsonArray())
					syncNpcs.Add(new SyncNpc { Id = (string)n["id"], Map = m.Key, Name = (string)n["name"], Dialog = string.Join("|", n["dialog"].AsArray().Select(x => (string)x)),
						Sprite = (int)n["sprite"], X = Num(n["x"]), Y = Num(n["y"]), HomeX = Num(n["x"]), HomeY = Num(n["y"]),
						Dir = (string)n["dir"] ?? "down", HomeDir = (string)n["dir"] ?? "down", Leash = Num(n["leash"]) });
				foreach (var n in m.Value["props"]?.AsArray() ?? new JsonArray())
					syncProps.Add(new SyncProp { Id = (string)n["id"], Map = m.Key, Type = (string)n["type"], Sprite = (string)n["sprite"],
						Carry = (string)n["type"] != "door", X = Num(n["x"]), Y = Num(n["y"]), HomeX = Num(n["x"]), HomeY = Num(n["y"]) });
				foreach (var n in m.Value["enemies"]?.AsArray() ?? new JsonArray())
					syncEnemies.Add(new SyncEnemy { Id = (string)n["id"], Map = m.Key, Sheet = (string)n["sheet"], X = Num(n["x"]), Y = Num(n["y"]),
						HomeX = Num(n["x"]), HomeY = Num(n["y"]), Hp = (int)n["hp"], MaxHp = (int)n["hp"], Atk = (int)n["atk"], Def = (int)n["def"],
						Exp = (int)n["exp"], Respawn = Num(n["respawn"], 10f) });
			}
		}

		[Route("/v2/sync.php")]
		string Sync(Request r)
		{
			lock (this) {
				var a = AccountOf(r.Q.GetValueOrDefault("uid"));
				if (a == null) return Json(new JsonObject { ["ok"] = 0 });
				SyncSeed();
				var now = DateTime.UtcNow;
				foreach (var gone in syncPlayers.Values.Where(p => (now - p.Seen).TotalSeconds > SyncTimeout).ToList()) Leave(gone, true);
				if (!syncPlayers.TryGetValue(a.Uid, out var me)) syncPlayers[a.Uid] = me = new SyncPlayer { Uid = a.Uid, Nick = a.Nickname };
				var map = r.Q.GetValueOrDefault("map") ?? "";
				if (me.Map != map) { Leave(me, false); me.Map = map; me.Arrived = now; }
				me.Seen = now;
				me.S = r.Q;
				me.X = Num(me.Get("x"));
				me.Y = Num(me.Get("y"));
				// The map's host: the first one there, then the next to arrive when he leaves.
				if (!mapHosts.TryGetValue(map, out var host) || !syncPlayers.TryGetValue(host, out var h) || h.Map != map)
					mapHosts[map] = syncPlayers.Values.Where(p => p.Map == map).OrderBy(p => p.Arrived).First().Uid;
				foreach (var act in me.Get("act").Split('|', StringSplitOptions.RemoveEmptyEntries)) Act(me, act.Split(':'), now);
				if (mapHosts[map] == me.Uid) Reports(me);
				foreach (var p in syncProps.Where(p => p.HomeAt <= now)) { p.X = p.HomeX; p.Y = p.HomeY; p.HomeAt = null; }
				foreach (var e in syncEnemies.Where(e => e.State == "dead" && e.RespawnAt <= now)) {
					e.State = "idle"; e.Aggro = ""; e.Hp = e.MaxHp; e.X = e.HomeX; e.Y = e.HomeY; e.Seq++;
				}
				return Json(SyncReply(me, me.Get("full") == "1", now));
			}
		}

		// Quitting lets go of everything; changing map only of props, a carried player goes along.
		void Leave(SyncPlayer p, bool quit)
		{
			foreach (var prop in syncProps.Where(x => x.HeldBy == p.Uid)) { prop.HeldBy = ""; prop.X = prop.HomeX; prop.Y = prop.HomeY; prop.HomeAt = null; }
			p.Holding = "";
			if (!quit) return;
			if (syncPlayers.TryGetValue(p.HoldingPlayer, out var held)) held.HeldBy = "";
			if (syncPlayers.TryGetValue(p.HeldBy, out var carrier)) carrier.HoldingPlayer = "";
			syncPlayers.Remove(p.Uid);
		}

		void Act(SyncPlayer me, string[] a, DateTime now)
		{
			string id = a.Length > 1 ? a[1] : "";
			var prop = syncProps.Find(p => p.Map == me.Map && p.Id == id);
			syncPlayers.TryGetValue(id, out var other);
			if (other != null && (other.Map != me.Map || other == me)) other = null;
			bool free = me.Holding == "" && me.HoldingPlayer == "" && me.HeldBy == "" && me.Get("alive") == "1";
			switch (a[0]) {
				case "grab":
					if (prop == null || !prop.Carry || prop.HeldBy != "" || !free) break;
					prop.HeldBy = me.Uid; prop.HomeAt = null; me.Holding = id;
					break;
				case "drop":
					if (prop == null || prop.HeldBy != me.Uid || a.Length < 4) break;
					prop.HeldBy = ""; me.Holding = "";
					prop.X = Num(a[2]); prop.Y = Num(a[3]);
					bool away = Math.Abs(prop.X - prop.HomeX) + Math.Abs(prop.Y - prop.HomeY) > 0.05f;
					prop.HomeAt = away ? now.AddSeconds(returnAfter) : (DateTime?)null;
					break;
				case "grabp":
					if (other == null || other.Get("crate") != "1" || other.HeldBy != "" || !free) break;
					other.HeldBy = me.Uid; me.HoldingPlayer = id;
					break;
				case "dropp":
					if (me.HoldingPlayer != id) break;
					me.HoldingPlayer = "";
					if (syncPlayers.TryGetValue(id, out var held)) held.HeldBy = "";
					break;
				case "door":
					if (prop != null && prop.Type == "door") prop.Open = !prop.Open;
					break;
				case "hit":
					var e = syncEnemies.Find(x => x.Map == me.Map && x.Id == id);
					if (e == null || e.State == "dead" || a.Length < 3) break;
					e.Hp -= int.Parse(a[2]);
					e.Seq++;
					if (e.Hp > 0) { e.State = "chase"; e.Aggro = me.Uid; break; }
					e.Hp = 0; e.State = "dead"; e.Aggro = ""; e.RespawnAt = now.AddSeconds(e.Respawn);
					break;
				case "phit":
					// Both switches on and both standing; the victim's client checks the zone.
					if (other == null || a.Length < 3 || me.Get("pvp") != "1" || other.Get("pvp") != "1") break;
					if (me.Get("alive") != "1" || other.Get("alive") != "1" || other.HeldBy != "") break;
					other.Hurts.Add(new JsonObject { ["from"] = me.Uid, ["dmg"] = int.Parse(a[2]) });
					break;
			}
		}

		// The host's word on where the map's NPCs and enemies are; an enemy's state only if he saw its latest change.
		void Reports(SyncPlayer me)
		{
			foreach (var line in me.Get("npcs").Split(';', StringSplitOptions.RemoveEmptyEntries)) {
				var f = line.Split(',');
				var n = syncNpcs.Find(x => x.Map == me.Map && x.Id == f[0]);
				if (n == null || f.Length < 4) continue;
				n.X = Num(f[1]); n.Y = Num(f[2]); n.Dir = f[3];
			}
			foreach (var line in me.Get("enemies").Split(';', StringSplitOptions.RemoveEmptyEntries)) {
				var f = line.Split(',');
				var e = syncEnemies.Find(x => x.Map == me.Map && x.Id == f[0]);
				if (e == null || f.Length < 7 || e.State == "dead") continue;
				e.X = Num(f[1]); e.Y = Num(f[2]); e.Dir = f[3];
				if (f[6] == e.Seq.ToString() && f[4] != "dead" && (f[4] != e.State || f[5] != e.Aggro)) { e.State = f[4]; e.Aggro = f[5]; e.Seq++; }
			}
		}

		static string Toward(float dx, float dy) => Math.Abs(dx) > Math.Abs(dy) ? (dx > 0 ? "right" : "left") : (dy > 0 ? "up" : "down");

		JsonObject SyncReply(SyncPlayer me, bool full, DateTime now)
		{
			var here = syncPlayers.Values.Where(p => p.Map == me.Map).ToList();
			var players = new JsonArray();
			foreach (var p in here.Where(p => p != me))
				players.Add(new JsonObject {
					["uid"] = p.Uid, ["nickname"] = p.Nick, ["race"] = p.Get("race"), ["skin_head"] = p.Int("head"),
					["skin_hairstyle"] = p.Int("hair"), ["skin_body"] = p.Int("body"), ["skin_weapon"] = p.Int("weapon"),
					["x"] = p.X, ["y"] = p.Y, ["dir"] = p.Get("dir"), ["walk"] = p.Int("walk"), ["alive"] = p.Int("alive"),
					["boxed"] = p.Int("crate"), ["heldBy"] = p.HeldBy, ["pvp"] = p.Int("pvp"), ["def"] = p.Int("def"),
					["chat"] = p.Get("chat"), ["chatSeq"] = p.Int("chatSeq"), ["attack"] = p.Int("attack"), ["talk"] = p.Get("talk"),
					["hurtSeq"] = p.Int("hurtSeq"), ["hurtFor"] = Num(p.Get("hurtFor")) });
			var props = new JsonArray();
			foreach (var p in syncProps.Where(p => p.Map == me.Map))
				props.Add(new JsonObject {
					["id"] = p.Id, ["type"] = p.Type, ["sprite"] = p.Sprite, ["carryable"] = p.Carry ? 1 : 0, ["x"] = p.X, ["y"] = p.Y,
					["heldBy"] = p.HeldBy, ["open"] = p.Open ? 1 : 0,
					["homeIn"] = p.HomeAt is DateTime at ? (int)Math.Max(0, (at - now).TotalSeconds) : -1 });
			var npcs = new JsonArray();
			foreach (var n in syncNpcs.Where(n => n.Map == me.Map)) {
				// Held still by the host while someone talks to it, and turned to the speaker.
				var speaker = here.Find(p => p.Get("talk") == n.Id);
				var o = new JsonObject {
					["id"] = n.Id, ["full"] = full ? 1 : 0, ["sprite"] = n.Sprite, ["x"] = n.X, ["y"] = n.Y,
					["dir"] = speaker != null ? Toward(speaker.X - n.X, speaker.Y - n.Y) : n.Dir,
					["homeX"] = n.HomeX, ["homeY"] = n.HomeY, ["homeDir"] = n.HomeDir, ["leash"] = n.Leash };
				if (full) { o["name"] = n.Name; o["dialog"] = n.Dialog; }
				npcs.Add(o);
			}
			var enemies = new JsonArray();
			foreach (var e in syncEnemies.Where(e => e.Map == me.Map))
				enemies.Add(new JsonObject {
					["id"] = e.Id, ["sheet"] = e.Sheet, ["x"] = e.X, ["y"] = e.Y, ["dir"] = e.Dir, ["state"] = e.State, ["aggro"] = e.Aggro,
					["seq"] = e.Seq, ["hp"] = e.Hp, ["maxHp"] = e.MaxHp, ["atk"] = e.Atk, ["def"] = e.Def, ["exp"] = e.Exp });
			syncPlayers.TryGetValue(me.HeldBy, out var carrier);
			var hurts = me.Hurts;
			me.Hurts = new JsonArray();
			return new JsonObject {
				["ok"] = 1, ["host"] = mapHosts[me.Map], ["players"] = players, ["props"] = props, ["npcs"] = npcs, ["enemies"] = enemies,
				["holding"] = me.Holding, ["holdingPlayer"] = me.HoldingPlayer, ["heldBy"] = me.HeldBy,
				["carrierMap"] = carrier?.Map ?? "", ["carrierX"] = carrier?.X ?? 0f, ["carrierY"] = carrier?.Y ?? 0f, ["hurts"] = hurts };
		}
	}
}
