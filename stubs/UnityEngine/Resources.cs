// Stand-in for Unity's Resources: blank placeholder assets named by Resources/placeholders.txt (see the contract).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        class Entry { public string path; public string[] names; public bool sheet; public int w = 32, h = 32; }
        static Dictionary<string, Entry> list;
        static readonly Dictionary<string, Object[]> cache = new Dictionary<string, Object[]>();

        static Dictionary<string, Entry> List()
        {
            if (list != null) return list;
            list = new Dictionary<string, Entry>();
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "placeholders.txt");
            if (!File.Exists(file)) return list;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // A path with spaces is written in double quotes.
                string path = line, rest = "";
                int q = line.StartsWith("\"") ? line.IndexOf('"', 1) : -1;
                if (q > 0) { path = line.Substring(1, q - 1); rest = line.Substring(q + 1); }
                else { int sp = line.IndexOfAny(new[] { ' ', '\t' }); if (sp > 0) { path = line.Substring(0, sp); rest = line.Substring(sp); } }
                var tok = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
                tok.Insert(0, path);
                var e = new Entry { path = path };
                string last = e.path.Substring(e.path.LastIndexOf('/') + 1);
                var size = tok.FirstOrDefault(t => t.StartsWith("@"));
                if (size != null)
                {
                    tok.Remove(size);
                    var wh = size.Substring(1).Split('x');
                    e.w = int.Parse(wh[0]); e.h = int.Parse(wh[1]);
                }
                if (tok.Count == 1) e.names = new[] { last };
                else if (tok.Count == 2 && int.TryParse(tok[1], out int n)) { e.sheet = true; e.names = Enumerable.Range(0, n).Select(i => last + "_" + i).ToArray(); }
                else { e.sheet = true; e.names = tok.Skip(1).ToArray(); }
                list[e.path] = e;
            }
            return list;
        }

        static Object[] Assets(string path, Type type)
        {
            path = path.Trim('/');
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out var got)) return got;
            Object[] made = Array.Empty<Object>();
            if (List().TryGetValue(path, out var e))
            {
                if (type == typeof(Sprite) || type == typeof(Object))
                {
                    var tex = new Texture2D(e.w * (e.sheet ? e.names.Length : 1), e.h) { name = e.path.Substring(e.path.LastIndexOf('/') + 1) };
                    made = e.names.Select((n, i) => (Object)new Sprite
                    {
                        name = n, texture = tex, rect = new Rect(i * e.w, 0, e.w, e.h), pixelsPerUnit = 32f, pivot = new Vector2(e.w / 2f, e.h / 2f)
                    }).ToArray();
                }
                else if (type == typeof(AudioClip)) made = new Object[] { new AudioClip { name = Last(path) } };
                else if (type == typeof(Shader)) made = new Object[] { new Shader { name = Last(path) } };
                else if (type == typeof(Material)) made = new Object[] { new Material((Shader)null) { name = Last(path) } };
                else if (type == typeof(Texture2D) || type == typeof(Texture)) made = new Object[] { new Texture2D(e.w, e.h) { name = Last(path) } };
            }
            return cache[key] = made;
        }
        static string Last(string p) => p.Substring(p.LastIndexOf('/') + 1);

        /// <summary>
        /// Unity loads real assets from the project's Resources folders. Here a path not listed in
        /// Resources/placeholders.txt gives null, and a listed path gives a blank placeholder that
        /// is built once and cached by type and path.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Assets(path, typeof(T)).OfType<T>().FirstOrDefault();
        public static Object Load(string path) => Load<Object>(path);
        public static T[] LoadAll<T>(string path) where T : Object => Assets(path, typeof(T)).OfType<T>().ToArray();
        /// <summary>
        /// This does nothing here, while Unity's version unloads assets nothing references and
        /// returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }
}
