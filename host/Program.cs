// Host: plays Unity's part for the game's scripts. Starts the server stand-in (unless GAME_SERVER names
// one), boots the engine stand-in, runs the frame loop in real time and reads typed commands from stdin.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Uses the invariant culture for this thread and for any thread started later, so
            // parses and formats that name no culture, in the game's scripts too, read and write
            // numbers with a dot.
            Console.OutputEncoding = Encoding.UTF8;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Runs before Boot, so GAME_SERVER already holds the address when the engine and the
            // game's scripts start.
            var server = StartServer();
            Console.WriteLine("[Host] server " + server);

            // Standard input is read on its own background thread because ReadLine blocks. That
            // way the frame loop keeps stepping while nothing is typed, and the reader does not
            // keep the process alive.
            var commands = new BlockingCollection<string>();
            new Thread(() => {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                // At the end of input this marks the queue finished. IsCompleted turns true only
                // once every queued line has also been taken, so the loop runs what was typed and
                // then stops.
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            Boot();
            var clock = Stopwatch.StartNew();
            // busyUntil is the time, in seconds on the clock, before which no new command is
            // taken. held is the key still down from a press or hold.
            double last = 0, busyUntil = 0;
            Key held = Key.None;
            while (!Engine.Quit)
            {
                double now = clock.Elapsed.TotalSeconds;
                // The step is capped at 0.1 s. If 0.4 s went by, for example during a slow console
                // write, the game sees one 0.1 s step instead of one large jump.
                Engine.Step((float)Math.Min(0.1, now - last));
                last = now;
                if (now >= busyUntil)
                {
                    // The key is released as soon as the command's time is up and before the next
                    // command is read. A press therefore lasts 0.05 s, and the last key is let go
                    // even when input has ended.
                    if (held != Key.None) { Engine.KeyUp(held); held = Key.None; }
                    if (commands.IsCompleted) break;
                    if (commands.TryTake(out var command))
                    {
                        Console.WriteLine("> " + command);
                        // A negative wait only comes from quit. A zero wait lets the next command
                        // be taken on the next pass, about 15 ms later.
                        double wait = Run(command, ref held);
                        if (wait < 0) break;
                        busyUntil = now + wait;
                    }
                }
                // The sleep only paces the loop; the step size comes from the stopwatch, so frame
                // length does not depend on this value.
                Thread.Sleep(15);
            }
            return 0;
        }

        /// <summary>The server stand-in on a free loopback port, or the one GAME_SERVER names.</summary>
        public static string StartServer()
        {
            // An address set in GAME_SERVER is used as given and no local server is started.
            var address = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(address))
            {
                address = GameServer.Server.Start().Address;
                // The address is written back to the environment, so a second call returns it
                // instead of starting another server.
                Environment.SetEnvironmentVariable("GAME_SERVER", address);
            }
            return address;
        }

        public static void Boot()
        {
            // The debug switch a build would set in the Inspector.
            Globals.debug = Environment.GetEnvironmentVariable("GAME_DEBUG") == "1";
            // The builder is assigned before Engine.Boot, which is handed the launcher's name.
            Engine.SceneBuilder = Scenes.Build;
            Engine.Boot(Scenes.Launcher, typeof(Globals).Assembly);
        }

        /// <summary>Carries out one typed command; returns how long to let the game run before the next.</summary>
        public static double Run(string command, ref Key held)
        {
            // Splits off only the first word, so "hold Space 2" gives "hold" and "Space 2", and
            // "type" keeps its spaces.
            var words = command.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                // A tap lasts as long as a finger's, so the physics steps see it too.
                case "press": held = ParseKey(rest); Engine.KeyDown(held); return 0.05;
                // Expects a key and then a number of seconds, as in "hold Space 2". The key stays
                // down for that long and is released by the main loop.
                case "hold":
                    var parts = rest.Split(' ');
                    held = ParseKey(parts[0]);
                    Engine.KeyDown(held);
                    return double.Parse(parts[1], CultureInfo.InvariantCulture);
                case "type": Engine.Type(rest); return 0.05;
                case "click": Click(rest); return 0.05;
                case "wait": return double.Parse(rest, CultureInfo.InvariantCulture);
                // Output is written at once and takes no game time.
                case "screen": Console.Write(Screen()); return 0;
                case "quit": return -1;
                case "": return 0;
            }
            Console.WriteLine("[Host] unknown command: " + command);
            return 0;
        }

        static Key ParseKey(string name)
        {
            // The parse ignores case, so "space" and "Space" give the same key. A name that is not
            // in Key makes Enum.Parse throw.
            return Enum.Parse<Key>(name.Trim(), true);
        }

        /// <summary>Pointer enter, then the click the scene wires to that object.</summary>
        public static void Click(string name)
        {
            // GameObject.Find takes a name or a path such as "/Canvas/Connexion".
            var go = GameObject.Find(name);
            if (go == null) { Console.WriteLine("[Host] nothing named " + name); return; }
            foreach (var handler in go.GetComponents<MonoBehaviour>())
                if (handler is IPointerEnterHandler enter) enter.OnPointerEnter(null);
            // An object with no entry in Scenes.Clicks gets only the enter.
            if (Scenes.Clicks.TryGetValue(go, out var click)) click();
        }

        /// <summary>The text of every visible label with its object's path, the drawn sprites, then one status line.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            // Runs two passes over all roots, so every label line comes before every sprite line.
            foreach (var root in Engine.Roots) Labels(root.transform, "", sb);
            foreach (var root in Engine.Roots) Sprites(root.transform, "", sb);
            // There is no Player outside world scenes, such as the launcher, so the position part
            // is left empty there.
            var player = GameObject.Find("/Player");
            var at = player == null ? "" : string.Format(CultureInfo.InvariantCulture, " pos=({0:0.00},{1:0.00}) facing={2}",
                player.transform.position.x, player.transform.position.y, Movement.player_anim_direction);
            sb.AppendFormat(CultureInfo.InvariantCulture, "[status] scene={0} map={1}{2} HP={3}/{4} MP={5}/{6} Kimas={7} level={8} exp={9}\n",
                Scenes.Current, Globals.g_map, at, Globals.currentHP, Globals.maxHP, Globals.currentMP, Globals.maxMP,
                Globals.kimas, Globals.level, Globals.exp);
            return sb.ToString();
        }

        static void Labels(Transform t, string path, StringBuilder sb)
        {
            var go = t.gameObject;
            // An inactive object hides its whole subtree, so the walk does not go into its
            // children.
            if (!go.activeSelf) return;
            var canvas = go.GetComponent<Canvas>();
            // A disabled canvas hides everything under it, the same as an inactive object.
            if (canvas != null && !canvas.enabled) return;
            path += "/" + go.name;
            var text = go.GetComponent<Text>();
            // Trailing newlines are trimmed so that each label takes exactly one line.
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) sb.Append(path).Append(": ").Append(text.text.TrimEnd('\n')).Append('\n');
            var tmp = go.GetComponent<TextMeshProUGUI>();
            if (tmp != null && tmp.enabled && !string.IsNullOrEmpty(tmp.text)) sb.Append(path).Append(": ").Append(tmp.text.TrimEnd('\n')).Append('\n');
            var image = go.GetComponent<Image>();
            // An image is listed by its sprite's name. A fully transparent image counts as not
            // drawn.
            if (image != null && image.enabled && image.sprite != null && image.color.a > 0f) sb.Append(path).Append(" [").Append(image.sprite.name).Append("]\n");
            foreach (Transform child in t) Labels(child, path, sb);
        }

        /// <summary>One line for each sprite the world would draw: path, sprite, position, sorting order, flip.</summary>
        static void Sprites(Transform t, string path, StringBuilder sb)
        {
            var go = t.gameObject;
            // Sprites skip the canvas check that Labels makes and follow only activeSelf and their
            // own renderer.
            if (!go.activeSelf) return;
            path += "/" + go.name;
            var sr = go.GetComponent<SpriteRenderer>();
            if (sr != null && sr.enabled && sr.sprite != null && sr.color.a > 0f)
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0} [{1}] at ({2:0.00},{3:0.00}) order={4}{5}{6}\n", path, sr.sprite.name,
                    t.position.x, t.position.y, sr.sortingOrder, sr.flipX ? " flipX" : "", sr.flipY ? " flipY" : "");
            foreach (Transform child in t) Sprites(child, path, sb);
        }
    }
}
