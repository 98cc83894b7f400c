using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Chat : MonoBehaviour
{
	public const int MaxLength = 100;
	// How long a bubble stays above the head.
	public const float BubbleSeconds = 9.2f;
	// Lines kept in the log.
	const int LogMax = 100;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void Bootstrap()
	{
		var go = new GameObject("Chat");
		go.AddComponent<Chat>();
		Object.DontDestroyOnLoad(go);
	}

	public static string Draft = ""; // while typing, shown next to the player
	public static readonly List<string> Log = new List<string>();
	public static bool Typing { get; private set; }

	// The last line this client said, and when.
	public static string MyLine = "";
	public static float MyLineAt = -999f;
	public static int Seq;

	// The log can be opened and scrolled one line at a time while nothing is
	// being typed.
	public static bool LogOpen;
	public static int Scroll;
	public const int LogLines = 5;
	public static int MaxScroll { get { return Mathf.Max(0, Log.Count - LogLines); } }

	void OnEnable()
	{
		// Text input delivers the typed characters with their diacritics.
		if (Keyboard.current != null)
			Keyboard.current.onTextInput += OnCharacter;
	}

	void OnDisable()
	{
		if (Keyboard.current != null)
			Keyboard.current.onTextInput -= OnCharacter;
	}

	void OnCharacter(char c)
	{
		if (!Typing)
			return;
		// Enter and Backspace are handled as keys, not characters.
		if (c == '\n' || c == '\r' || c == '\b')
			return;
		// Characters below space are dropped, so tabs and escape never reach the line.
		if (c < ' ') // the other control characters
			return;
		// Characters past MaxLength are dropped, not wrapped.
		if (Draft.Length < MaxLength)
			Draft += c;
	}

	void Update()
	{
		// Only while no music, dialog or menu holds the keyboard.
		bool here = Globals.canChat && !Music.Active && !Dialog.Open && !MainMenu.Open && !MenuShop.Open && !MenuInn.Busy;
		// Losing the keyboard throws away the draft and closes the log.
		if (!here)
		{
			Typing = false;
			Draft = "";
			LogOpen = false;
			return;
		}

		if (Keys.Pressed(Key.Enter) || Keys.Pressed(Key.NumpadEnter))
		{
			if (Typing)
				Send();
			else if (!Globals.preventEverything)
			{
				Typing = true;
				// A new line starts outside the history, so the first Up gives the newest sent
				// line.
				recall = -1;
			}
		}

		if (!Typing)
		{
			// F1 opens and closes the log; while it is open, Page Up shows
			// older lines and Page Down newer ones.
			if (Keys.Pressed(Key.F1))
				LogOpen = !LogOpen;

			if (LogOpen)
			{
				if (Keys.Pressed(Key.PageUp))
					Scroll = Mathf.Max(0, Scroll - 1);
				if (Keys.Pressed(Key.PageDown))
					Scroll = Mathf.Min(MaxScroll, Scroll + 1);
			}
			return;
		}

		// Runs only while typing, so these keys never reach the log scroll.
		Backspace();
		Recall();

		// Escape drops the line being typed; the key is eaten so nothing else
		// reacts to it.
		if (Keys.Pressed(Key.Escape))
		{
			// Runs after Recall and Backspace in the same frame, so Escape still clears whatever
			// they set.
			Escape.Eat();
			Draft = "";
			Typing = false;
			recall = -1;
		}
	}

	// Up and down step through what you sent before, 20 lines kept. Down past
	// the newest empties the line.
	const int HistoryMax = 20;
	static readonly List<string> sent = new List<string>();
	static int recall = -1;

	static void Recall()
	{
		if (sent.Count == 0)
			return;
		if (Keys.Pressed(Key.UpArrow))
		{
			// Up from the oldest line stays on it.
			recall = recall < 0 ? sent.Count - 1 : Mathf.Max(0, recall - 1);
			Draft = sent[recall];
		}
		else if (Keys.Pressed(Key.DownArrow) && recall >= 0)
		{
			recall++;
			if (recall >= sent.Count)
			{
				recall = -1;
				Draft = "";
			}
			else
				Draft = sent[recall];
		}
	}

	static void Remember(string line)
	{
		// Only a repeat of the newest entry is skipped; older duplicates stay.
		if (sent.Count > 0 && sent[sent.Count - 1] == line)
			return;
		sent.Add(line);
		if (sent.Count > HistoryMax)
			sent.RemoveAt(0);
	}

	// Backspace held down deletes a few letters a second after the first delay,
	// like a text box, and stops with the key.
	const float EraseDelay = 0.36f;
	const float EraseRepeat = 0.055f;
	static float eraseNext;

	static void Backspace()
	{
		if (!Keys.Held(Key.Backspace))
		{
			// Releasing the key resets the timer, so the next press starts with the full delay
			// again.
			eraseNext = 0f;
			return;
		}
		if (Keys.Pressed(Key.Backspace))
		{
			Erase();
			eraseNext = Time.time + EraseDelay;
			return;
		}
		// Zero means no press was seen since the hold began, so nothing repeats.
		if (eraseNext == 0f || Time.time < eraseNext)
			return;
		Erase();
		eraseNext += EraseRepeat;
		// After a long frame the schedule restarts from now, so at most one letter goes per frame.
		if (eraseNext < Time.time)
			eraseNext = Time.time + EraseRepeat;
	}

	static void Erase()
	{
		if (Draft.Length > 0)
			Draft = Draft.Substring(0, Draft.Length - 1);
	}

	static void Send()
	{
		string line = Draft.Trim();
		Draft = "";
		Typing = false;
		recall = -1;

		if (line == "")
			return;
		// A pasted or recalled line can exceed MaxLength, so it is cut to 100 characters.
		if (line.Length > MaxLength)
			line = line.Substring(0, MaxLength);

		// Commands are kept in history too, before they run.
		Remember(line);
		if (ChatCommands.Run(line))
			return;

		// Seq counts only spoken lines, never commands.
		Seq++;
		MyLine = line;
		MyLineAt = Time.time;
		Add(Globals.nickname + ": " + line);
	}

	public static void Add(string line)
	{
		Log.Add(line);
		// The oldest line going moves every line up one, and the view with them.
		if (Log.Count > LogMax)
		{
			Log.RemoveAt(0);
			Scroll = Mathf.Max(0, Scroll - 1);
		}
		// Follow the newest line only when you are sitting on it, so a line
		// arriving mid-read does not jump away from where you are.
		if (Scroll >= Log.Count - LogLines - 1)
			Scroll = MaxScroll;
	}
}
