/*
 * Chat.Send hands each trimmed, non-empty line to Run. Run returns false for a line not starting
 * with a slash, so that line is said. It returns true for every other line, unknown commands
 * included, so none of them reach the chat. The look commands change the skin globals, and the
 * party and guild commands are passed on only inside a Reborn session.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// The slash commands. A command is handled here instead of being said, and
// its reply stays in this client.
public static class ChatCommands
{
	public static bool Run(string line)
	{
		if (!line.StartsWith("/"))
			return false;

		// This splits into at most two parts, so "/invite Ana Maria" gives the name "/invite" and
		// the whole rest as the argument, trimmed of extra spaces.
		string[] parts = line.Split(new[] { ' ' }, 2);
		string name = parts[0];
		string arg = parts.Length > 1 ? parts[1].Trim() : "";

		// Matching ignores case, but the unknown-command reply echoes the name as it was typed.
		switch (name.ToLower())
		{
			case "/clear":
				Chat.Log.Clear();
				Chat.Scroll = 0;
				break;
			case "/exit":
				Quit();
				break;
			case "/hair":
				Look(arg, "hairstyle", false);
				break;
			case "/skin":
				Look(arg, "body", false);
				break;
			case "/hat":
				Look(arg, "hat", true);
				break;
			case "/invite":
				// The usage check comes before the session check, so an empty name gets the usage
				// line even outside Reborn.
				if (arg == "") { Chat.Add("Usage: /invite nom"); break; }
				if (!Reborn()) break;
				RebornParty.Invite(arg);
				break;
			case "/join":
				if (!Reborn()) break;
				RebornParty.Join();
				break;
			case "/leave":
				if (!Reborn()) break;
				RebornParty.Leave();
				break;
			case "/guildcreate":
				if (arg == "") { Chat.Add("Usage: /guildcreate nom"); break; }
				if (!Reborn()) break;
				RebornGuild.Create(arg);
				break;
			case "/guildjoin":
				if (arg == "") { Chat.Add("Usage: /guildjoin nom"); break; }
				if (!Reborn()) break;
				RebornGuild.Apply(arg);
				break;
			case "/guildaccept":
				if (arg == "") { Chat.Add("Usage: /guildaccept nom"); break; }
				if (!Reborn()) break;
				RebornGuild.Accept(arg);
				break;
			case "/guildrefuse":
				if (arg == "") { Chat.Add("Usage: /guildrefuse nom"); break; }
				if (!Reborn()) break;
				RebornGuild.Refuse(arg);
				break;
			case "/leaveguild":
				if (!Reborn()) break;
				RebornGuild.Leave();
				break;
			case "/guild":
				if (!Reborn()) break;
				RebornGuild.Describe();
				break;
			case "/help":
				Help();
				break;
			default:
				Chat.Add("Commande inconnue : " + name);
				break;
		}
		return true;
	}

	// Highest numbers shown by /help.
	const int Hairstyles = 58;
	const int Bodies = 103;
	const int Hats = 44;

	static void Help()
	{
		Chat.Add("/clear - vider le journal");
		Chat.Add("/exit - quitter le jeu");
		Chat.Add("/hair 1-" + Hairstyles + " - changer de coiffure");
		Chat.Add("/hat 0-" + Hats + " - changer de chapeau");
		Chat.Add("/skin 1-" + Bodies + " - changer de tenue");
		// This opens the log on its newest lines so the help is seen at once.
		Chat.LogOpen = true;
		Chat.Scroll = Chat.MaxScroll;
	}

	// Parties and guilds exist only in a Reborn session.
	static bool Reborn()
	{
		if (RebornSession.Active)
			return true;
		Chat.Add("Les groupes n'existent que dans Reborn.");
		return false;
	}

	static void Quit()
	{
		Application.Quit();
	}

	// Sets the global, refreshes the player already on the map and saves it.
	// A number is accepted when its sheet exists; 0 only where bare is allowed.
	static void Look(string arg, string folder, bool bare)
	{
		int number;
		// For example, "/hat 0" passes because hats allow bare, "/hair 0" fails, and "/hair 7"
		// passes only if Resources holds sprites under Charsets/hairstyle/7.
		bool ok = int.TryParse(arg.Trim(), out number)
			&& (number == 0 ? bare : number > 0 && Resources.LoadAll<Sprite>("Charsets/" + folder + "/" + number).Length != 0);
		if (!ok)
		{
			Chat.Add("Ce numéro n'existe pas.");
			return;
		}

		string reply;
		if (folder == "hairstyle")
		{
			Globals.skin_hairstyle = number;
			reply = "Coiffure " + number + ".";
		}
		else if (folder == "body")
		{
			Globals.skin_body = number;
			reply = "Tenue " + number + ".";
		}
		else
		{
			Globals.skin_head = number;
			reply = number == 0 ? "Sans chapeau." : "Chapeau " + number + ".";
		}

		// The leading slash finds only a root object named Player; with none, the globals still
		// change and are saved.
		GameObject self = GameObject.Find("/Player");
		Movement m = self == null ? null : self.GetComponent<Movement>();
		if (m != null)
			m.UpdateSkin();
		if (NetSync.instance != null)
			NetSync.instance.PersistNow();

		Chat.Add(reply);
	}
}
