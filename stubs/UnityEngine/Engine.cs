// Stand-in for Unity's player loop: the control API a host drives (scenes, frames, input, logs) and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        public static Func<string, bool> SceneBuilder;
        public static bool Quit;
        public static List<string> OpenedUrls = new List<string>();
        public static Action<string> LogLine = Console.WriteLine;
        /// <summary>How long (ms) a frame waits for a web request a coroutine is waiting on, so runs repeat; 0 = never wait.</summary>
        public static int NetWaitMs = 5000;
        public static List<GameObject> Roots => objects.Where(g => !g.destroyed && g.transform.parent == null).ToList();

        internal static List<GameObject> objects = new List<GameObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static bool sortDirty;
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static string pendingScene;
        internal static float levelLoadTime;
        static int seq;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) { go.seq = ++seq; objects.Add(go); }
        internal static List<GameObject> AllObjects() => objects.Where(g => !g.destroyed).ToList();

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb) { mb.seq = ++seq; behaviours.Add(mb); sortDirty = true; }
            if (c is MonoBehaviour m && c.go.activeInHierarchy)
            {
                m.awoken = true;
                Send(m, "Awake");
                if (m.enabledFlag && !m.destroyed && m.go.activeInHierarchy) Send(m, "OnEnable");
            }
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var mi)) return mi;
            for (Type t = type; mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            return methods[(type, name)] = mi;
        }

        internal static bool Has(MonoBehaviour mb, string name) => Method(mb.GetType(), name) != null;

        // Calls a message by name like Unity does (any visibility); an exception is reported, never thrown.
        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            var mi = Method(mb.GetType(), name);
            if (mi == null) return;
            try
            {
                // Any message whose method returns an IEnumerator is started as a coroutine,
                // Update and OnEnable included. Unity does this for Start and some event messages
                // but refuses Update and the other per-frame messages as coroutines.
                object r = mi.Invoke(mb, mi.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e, mb.GetType().Name + "." + name); }
            catch (Exception e) { Report(e, mb.GetType().Name + "." + name); }
        }

        internal static void Report(Exception e, string where) =>
            LogLine?.Invoke("[Exception] " + e.GetType().Name + ": " + e.Message + " (in " + where + ")");

        static List<GameObject> Subtree(GameObject go)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.gameObject); foreach (var c in t.children.ToArray()) Walk(c); }
            Walk(go.transform);
            return list;
        }

        // Runs a change to activeSelf or parenting, then sends OnEnable/OnDisable where activeInHierarchy flipped.
        internal static void ChangeHierarchy(GameObject go, Action change)
        {
            var sub = Subtree(go);
            var before = sub.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < sub.Count; i++)
            {
                var g = sub[i];
                bool now = g.activeInHierarchy;
                if (now == before[i]) continue;
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.destroyed) continue;
                    if (now)
                    {
                        if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
                        if (mb.enabledFlag && g.activeInHierarchy) Send(mb, "OnEnable");
                    }
                    else
                    {
                        StopCoroutines(mb);
                        if (mb.awoken && mb.enabledFlag) Send(mb, "OnDisable");
                    }
                }
            }
        }

        internal static void QueueDestroy(Object o, float t) => pendingDestroy.Add((o, Time.t + t));

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject go)
            {
                var sub = Subtree(go);
                foreach (var g in sub)
                    if (g.activeInHierarchy)
                        foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                            if (mb.awoken && mb.enabledFlag && !mb.destroyed) Send(mb, "OnDisable");
                foreach (var g in sub)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
                go.transform.parentT?.children.Remove(go.transform);
                foreach (var g in sub)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
                objects.RemoveAll(g => g.destroyed);
            }
            else if (o is Transform) LogLine?.Invoke("[Error] Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabledFlag && mb.go.activeInHierarchy) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static List<MonoBehaviour> Sorted()
        {
            behaviours.RemoveAll(b => b.destroyed);
            if (sortDirty)
            {
                // Scripts with the same DefaultExecutionOrder run in the order they were added, by
                // seq. Unity does not promise any order between such scripts.
                behaviours = behaviours.OrderBy(b => (b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order) ?? 0).ThenBy(b => b.seq).ToList();
                sortDirty = false;
            }
            return behaviours.ToList();
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.enabledFlag && mb.go.activeInHierarchy;

        static void RunStarts()
        {
            foreach (var mb in Sorted())
                if (!mb.started && mb.awoken && Live(mb)) { mb.started = true; Send(mb, "Start"); }
        }

        static void Phase(string name)
        {
            foreach (var mb in Sorted())
                if (mb.started && Live(mb) && Has(mb, name)) Send(mb, name);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { LogLine?.Invoke("[Error] StartCoroutine: routine is null"); return null; }
            if (!owner.go.activeInHierarchy)
            {
                LogLine?.Invoke("[Error] Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb) { foreach (var c in coroutines) if (c.owner == (object)mb) c.stopped = true; }

        static void Advance(Coroutine co)
        {
            while (true)
            {
                if (co.stopped || co.owner.destroyed) { co.done = true; return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e, co.owner.GetType().Name + " coroutine"); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y; co.frame = Time.frameCount;
                if (y is WaitForSeconds w) co.until = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime r) co.until = Time.unscaledTime + r.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool fixedPhase)
        {
            if (co.wait is WaitForFixedUpdate) return fixedPhase;
            if (fixedPhase) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.time >= co.until - 1e-5f && Time.frameCount > co.frame;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= co.until - 1e-5f && Time.frameCount > co.frame;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                default: return Time.frameCount > co.frame;
            }
        }

        static void RunCoroutines(bool fixedPhase)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.stopped || co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co, fixedPhase)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>One frame of dt seconds, in Unity's order.</summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.dt = dt; Time.t += dt; Time.unscaled += dt;
            Keyboard.current.BeginFrame();
            RunStarts();
            float fd = Time.fixedDeltaTime;
            // There is no cap on fixed steps per frame. Step(1f) with a fixedDeltaTime of 0.02
            // runs FixedUpdate and physics 50 times. Unity limits the catch-up through
            // Time.maximumDeltaTime.
            while (Time.fixedT + fd <= Time.t + 1e-4f)
            {
                Time.fixedT += fd;
                Time.inFixed = true;
                try
                {
                    Phase("FixedUpdate");
                    Physics2D.Simulate(fd);
                    RunCoroutines(true);
                }
                finally { Time.inFixed = false; }
            }
            RunStarts();
            Phase("Update");
            RunCoroutines(false);
            Phase("LateUpdate");
            // OnGUI is sent once per frame, after LateUpdate. Unity calls OnGUI several times per
            // frame, once for each GUI event such as Layout and Repaint.
            Phase("OnGUI");
            for (int pass = 0; pass < 8; pass++)
            {
                var due = pendingDestroy.Where(p => p.at <= Time.t + 1e-5f).ToList();
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.at <= Time.t + 1e-5f);
                foreach (var p in due) DestroyNow(p.obj);
            }
            if (pendingScene != null) { string s = pendingScene; pendingScene = null; LoadSceneNow(s); }
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            float end = Time.t + seconds;
            while (Time.t < end - 1e-5f) Step(dt);
        }

        static void LoadSceneNow(string name)
        {
            foreach (var root in Roots) if (!root.dontDestroy) DestroyNow(root);
            SceneManager.active = new Scene { name = name };
            levelLoadTime = Time.t;
            bool ok = false;
            try { ok = SceneBuilder?.Invoke(name) ?? false; }
            catch (Exception e) { Report(e, "SceneBuilder(" + name + ")"); }
            if (!ok) LogLine?.Invoke("[Error] Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            try { SceneManager.RaiseLoaded(SceneManager.active); }
            catch (Exception e) { Report(e, "sceneLoaded"); }
        }

        public static void Boot(string firstScene, params Assembly[] scripts)
        {
            var inits = scripts.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null).ToList();
            void Run(bool before)
            {
                // Only BeforeSceneLoad methods run before the first scene. Every other load type,
                // including SubsystemRegistration, AfterAssembliesLoaded and BeforeSplashScreen,
                // runs here after the scene has loaded, whereas Unity runs those three even
                // earlier than BeforeSceneLoad.
                foreach (var (m, a) in inits)
                    if ((a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad) == before)
                    {
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Report(e.InnerException ?? e, m.DeclaringType.Name + "." + m.Name); }
                    }
            }
            Run(true);
            LoadSceneNow(firstScene);
            Run(false);
        }

        public static void Reset()
        {
            foreach (var root in Roots) DestroyNow(root);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            pendingScene = null; levelLoadTime = 0;
            Time.t = Time.fixedT = Time.unscaled = Time.dt = 0; Time.frameCount = 0; Time.inFixed = false;
            Keyboard.current = new Keyboard();
            InputField.focused = null;
            SceneManager.ClearHandlers(); SceneManager.active = default;
            Quit = false; OpenedUrls.Clear();
            Physics2D.ResetState();
            Shader.Globals.Clear();
            AudioSource.Heard.Clear();
        }

        public static void KeyDown(Key k) => Keyboard.current.Queue(k, true, 0);
        public static void KeyUp(Key k) => Keyboard.current.Queue(k, false, 0);
        public static void Press(Key k) { Keyboard.current.Queue(k, true, 0); Keyboard.current.Queue(k, false, 1); }
        public static void Type(string text) => Keyboard.current.typed.Append(text);
    }
}
