// Stand-in for the game's server: the way in (open and version checks, login, character load and save).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		// getCharacterData's fields in LoginQueue's order; saveCharacterData names them the same way.
		static readonly string[] Fields = { "nickname", "exp", "level", "kimas", "g_map", "g_pos_x", "g_pos_y", "g_pos_dir",
			"skin_sex", "skin_head", "skin_hairstyle", "skin_body", "skin_weapon", "race", "classe", "currentHP", "maxHP", "currentMP", "maxMP", "pvp" };
		// What an account without a character reads (the empty map sends it to CharacterCreation) and a first save starts from.
		static readonly string[] NoCharacter = { "", "0", "1", "0", "", "0", "0", "down", "1", "1", "1", "1", "1", "Humain-Femme", "Guerrier", "48", "48", "38", "38", "0" };

		[Route("/v2/open.php")]
		string Open(Request r)
		{
			var o = Data["open"];
			return Json(new JsonObject { ["ok"] = 1, ["opened"] = (int)o["opened"], ["message"] = (string)o["message"] });
		}

		[Route("/v2/version.php")]
		string Version(Request r)
		{
			var latest = (string)Data["latest"];
			r.Q.TryGetValue("version", out var v);
			return Json(new JsonObject { ["ok"] = 1, ["latest"] = latest, ["uptodate"] = v == latest ? 1 : 0 });
		}

		[Route("/events/game/classic/login/")]
		string Login(Request r)
		{
			r.Q.TryGetValue("nickname", out var name);
			r.Q.TryGetValue("password", out var pass);
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pass)) return "Veuillez remplir tous les champs.";
			lock (this) {
				var a = Named(name);
				if (a == null) return "Ce pseudo n'existe pas.";
				if (a.Password != pass) return "Mot de passe incorrect.";
				// One session per account, kept across logins so a second client of the same account stays valid.
				a.Uid ??= Guid.NewGuid().ToString("N");
				return "__" + a.Uid;
			}
		}

		[Route("/events/game/classic/getCharacterData/")]
		string GetCharacterData(Request r)
		{
			lock (this) {
				var a = AccountOf(r.Q.GetValueOrDefault("uid"));
				if (a == null) return "Session invalide.";
				var c = (string[])(a.Character ?? NoCharacter).Clone();
				c[0] = a.Nickname;
				return string.Join("╨╚", c);
			}
		}

		// A save may carry only some fields: the others keep their values.
		[Route("/events/game/classic/saveCharacterData/")]
		string SaveCharacterData(Request r)
		{
			lock (this) {
				var a = AccountOf(r.Q.GetValueOrDefault("uid"));
				if (a == null) return "Session invalide.";
				var c = (string[])(a.Character ?? NoCharacter).Clone();
				c[0] = a.Nickname;
				for (int i = 1; i < Fields.Length; i++)
					if (r.Q.TryGetValue(Fields[i], out var v)) c[i] = v;
				a.Character = c;
				return "ok";
			}
		}
	}
}
