// Stand-in for the game's server: capture the flag, one match for the lobby, answered as the CTFState CTFMatch reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		class CtfPlayer { public int Side; public bool Loaded; public DateTime Seen; }

		// uid -> the side he answered READY for; the match is these players.
		readonly Dictionary<string, CtfPlayer> ctfPlayers = new Dictionary<string, CtfPlayer>();
		string ctfState = "waiting";
		DateTime ctfRunningAt;
		int ctfRed, ctfBlue;

		// A player silent this long has quit the game: he is out, so the match can end and start again.
		static readonly TimeSpan CtfGone = TimeSpan.FromSeconds(15);

		// ?uid=&classic=1&map=&do=state|ready&side=N|loaded|capture|leave
		[Route("/v2/ctf.php")]
		string Ctf(Request r)
		{
			var c = Data["ctf"];
			string lobby = (string)c["lobby"] ?? "", arena = (string)c["arena"] ?? "";
			int length = (int)c["length"], countdown = (int)c["countdown"];
			string uid = r.Q.GetValueOrDefault("uid"), map = r.Q.GetValueOrDefault("map") ?? "", what = r.Q.GetValueOrDefault("do") ?? "state";
			lock (this) {
				if (AccountOf(uid) == null) return Json(new JsonObject { ["ok"] = 0, ["note"] = "session" });
				var now = DateTime.UtcNow;
				foreach (var gone in ctfPlayers.Where(p => now - p.Value.Seen > CtfGone).Select(p => p.Key).ToList()) ctfPlayers.Remove(gone);
				ctfPlayers.TryGetValue(uid, out var me);
				if (me != null) me.Seen = now;

				// The clock: startsIn counts the countdown down, then secondsLeft the match.
				double run = ctfState == "running" ? (now - ctfRunningAt).TotalSeconds : 0;
				int startsIn = Math.Max(0, (int)Math.Ceiling(countdown - run));
				int secondsLeft = Math.Max(0, (int)Math.Ceiling(length - Math.Max(0, run - countdown)));
				if (ctfState == "running" && secondsLeft == 0) ctfState = "ended";

				string note = "";
				if (what == "ready") {
					int side = int.TryParse(r.Q.GetValueOrDefault("side"), out var s) ? s : 0;
					if (ctfState != "waiting") note = "busy";
					else if (map != lobby || side < 1 || side > 2) note = "notinroom";
					else if (arena == "") note = "noarena";
					else {
						me = ctfPlayers[uid] = new CtfPlayer { Side = side, Seen = now };
						note = "ready";
						if (ctfPlayers.Values.Any(p => p.Side == 1) && ctfPlayers.Values.Any(p => p.Side == 2)) ctfState = "starting";
					}
				}
				else if (what == "loaded" && me != null && ctfState == "starting") {
					me.Loaded = true;
					if (ctfPlayers.Values.All(p => p.Loaded)) { ctfState = "running"; ctfRunningAt = now; startsIn = countdown; secondsLeft = length; }
				}
				else if (what == "capture" && me != null && ctfState == "running" && startsIn == 0) {
					if (me.Side == 1) ctfRed++; else ctfBlue++;
				}
				else if (what == "leave" && me != null) {
					ctfPlayers.Remove(uid);
					me = null;
				}

				// Everybody gone: the next match starts from scratch.
				if (ctfState != "waiting" && ctfPlayers.Count == 0) { ctfState = "waiting"; ctfRed = ctfBlue = 0; }

				return Json(new JsonObject {
					["ok"] = 1, ["state"] = ctfState,
					["redReady"] = ctfPlayers.Values.Count(p => p.Side == 1), ["blueReady"] = ctfPlayers.Values.Count(p => p.Side == 2),
					["arena"] = arena, ["lobby"] = lobby, ["redScore"] = ctfRed, ["blueScore"] = ctfBlue,
					["startsIn"] = ctfState == "running" ? startsIn : countdown, ["secondsLeft"] = ctfState == "ended" ? 0 : secondsLeft,
					["myTeam"] = me != null ? me.Side : 0, ["myLoaded"] = me != null && me.Loaded ? 1 : 0, ["note"] = note
				});
			}
		}
	}
}
