// Stand-in for Unity's scripting core: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    public class Object
    {
        static int nextId;
        internal bool destroyed;
        readonly int id = --nextId;
        string nm = "";
        public virtual string name { get => nm; set => nm = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return b.destroyed;
            if (ReferenceEquals(b, null)) return a.destroyed;
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) Engine.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (Alive(go)) go.transform.root.gameObject.dontDestroy = true;
        }
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            var list = new List<T>();
            foreach (var go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Always throws here, where Unity clones the object and returns the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => throw new NotSupportedException("Instantiate is not part of the stand-in");
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true, dontDestroy;
        internal int seq;
        public Transform transform { get; private set; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, where Unity throws when a tag that is not defined
        /// is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            Engine.Register(this);
            foreach (var t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Always the active scene here, where Unity answers the scene the object is in, including
        /// the separate scene that objects kept across loads move to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (destroyed || value == activeSelfFlag) return;
            Engine.ChangeHierarchy(this, () => activeSelfFlag = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1 })
                    if (t == typeof(RectTransform) && !(transform is RectTransform)) ToRect();
                    else if (t != null && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        // Unity swaps the Transform for a RectTransform when a UI component arrives.
        void ToRect()
        {
            var old = transform;
            var rt = new RectTransform { go = this, localPosition = old.localPosition, localScale = old.localScale, localRotation = old.localRotation, parentT = old.parentT };
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var c in old.children) c.parentT = rt;
            components[components.IndexOf(old)] = rt;
            old.destroyed = true;
            transform = rt;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type t) => transform.GetComponent(t);
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public bool CompareTag(string t) => tag == t;

        // "/A/B" from a root, "A/B" from any object named A, a bare name anywhere; active objects only.
        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool rooted = path.StartsWith("/");
            string p = path.Trim('/');
            if (p.Length == 0) return null;
            string[] parts = p.Split('/');
            foreach (var go in Engine.AllObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (rooted && go.transform.parent != null) continue;
                Transform t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                // Past an active first object a path is followed like Transform.Find, inactive children included.
                if (t != null && (parts.Length > 1 || t.gameObject.activeInHierarchy)) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>()
        {
            foreach (var c in go.components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type) => go.components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => go.components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                list.AddRange(t.GetComponents<T>());
                foreach (var ch in t.children.ToArray()) Walk(ch);
            }
            Walk(transform);
            return list.ToArray();
        }
        /// <summary>
        /// includeInactive is ignored and inactive parents are searched too, where Unity with false
        /// skips components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public bool CompareTag(string t) => go.tag == t;
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed && go.activeInHierarchy)
                    Engine.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal int seq;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine c) { if (c != null) c.stopped = true; }
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
        public void Invoke(string method, float delay) => StartCoroutine(InvokeLater(method, delay));
        IEnumerator InvokeLater(string method, float delay) { yield return new WaitForSeconds(delay); Engine.Send(this, method); }
        public static void print(object m) => Debug.Log(m);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// World rotation is just the local one here, where Unity combines it with every parent's
        /// rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        /// <summary>
        /// Stored apart from rotation here, while Unity derives these angles from rotation and
        /// setting them turns the object.
        /// </summary>
        public Vector3 eulerAngles { get; set; }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 position
        {
            // Parent rotation plays no part here, where Unity also rotates the local offset by the
            // parent's rotation.
            get => parentT == null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition);
            set
            {
                if (parentT == null) { localPosition = value; return; }
                Vector3 s = parentT.lossyScale, d = value - parentT.position;
                localPosition = new Vector3(s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : 0);
            }
        }
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);
        public void SetAsLastSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Add(this); } }
        public void SetAsFirstSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Insert(0, this); } }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this))) return;
            Vector3 world = position;
            Engine.ChangeHierarchy(gameObject, () =>
            {
                parentT?.children.Remove(this);
                parentT = p;
                p?.children.Add(this);
            });
            // Only the world position is kept here, where Unity also keeps world rotation and
            // scale when worldPositionStays is true.
            if (worldPositionStays) position = world;
        }
        public bool IsChildOf(Transform t)
        {
            for (Transform x = this; x != null; x = x.parentT) if (ReferenceEquals(x, t)) return true;
            return false;
        }
        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                cur = cur.children.FirstOrDefault(c => c.gameObject.name == part && !c.destroyed);
                if (cur == null) return null;
            }
            return cur;
        }
        /// <summary>
        /// Moves along world axes here, where Unity's one-argument Translate moves along the
        /// object's own rotated axes.
        /// </summary>
        public void Translate(Vector3 d) => position += d;
        /// <summary>
        /// Rotation is left out here, where Unity applies the object's rotation as well as its
        /// position and scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// offsetMin and offsetMax are plain stored values here, not linked to anchoredPosition and
        /// sizeDelta as they are in Unity.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        // The size as laid out: sizeDelta plus the parent's size times the anchor spread.
        public Rect rect
        {
            get
            {
                Vector2 ps = parentT is RectTransform pr ? pr.rect.size : new Vector2(Screen.width, Screen.height);
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        /// <summary>
        /// Sets sizeDelta to size directly, where Unity chooses sizeDelta so that the laid out size
        /// on that axis equals size; the two agree only when that axis's anchors meet.
        /// </summary>
        public void SetSizeWithCurrentAnchors(int axis, float size) => sizeDelta = axis == 0 ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool fixedDone, done, stopped;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float s) { seconds = s; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float s) { seconds = s; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 here, where Unity reports partial progress while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    public static class Time
    {
        internal static float t, fixedT, unscaled, dt;
        internal static bool inFixed;
        public static float time => inFixed ? fixedT : t;
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => unscaled;
        public static float unscaledDeltaTime => dt;
        public static float realtimeSinceStartup => unscaled;
        public static float timeSinceLevelLoad => t - Engine.levelLoadTime;
        public static float fixedTime => fixedT;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        static string S(object m) => m?.ToString() ?? "Null";
        public static void Log(object m) => Engine.LogLine?.Invoke(S(m));
        public static void Log(object m, Object ctx) => Log(m);
        public static void LogWarning(object m) => Engine.LogLine?.Invoke("[Warning] " + S(m));
        public static void LogWarning(object m, Object ctx) => LogWarning(m);
        public static void LogError(object m) => Engine.LogLine?.Invoke("[Error] " + S(m));
        public static void LogError(object m, Object ctx) => LogError(m);
        public static void LogException(Exception e) => Engine.LogLine?.Invoke("[Exception] " + e.GetType().Name + ": " + e.Message);
        public static void LogFormat(string f, params object[] a) => Log(string.Format(f, a));
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed values here, where Unity reports false for isPlaying in edit mode and true for
        /// isEditor inside the editor.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Engine.Quit = true;
        /// <summary>
        /// Records and prints the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); Console.WriteLine("[OpenURL] " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable fixed sizes here, where Unity's Screen.width and height are read-only and
        /// report the real window.
        /// </summary>
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 480;
    }

    public static class Cursor { public static bool visible { get; set; } = true; }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These attributes drop their constructor arguments, where Unity keeps them, for example
    /// RangeAttribute's min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int a, int b) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float a, float b) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float a) { } }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) { this.order = order; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type u) { m_Type0 = t; m_Type1 = u; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded => name != null;
        public override string ToString() => name;
    }
    public static class SceneManager
    {
        internal static Scene active;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string name) => Engine.pendingScene = name;
        /// <summary>
        /// Only logs an error here, where Unity loads the scene at that build index.
        /// </summary>
        public static void LoadScene(int index) => Engine.LogLine?.Invoke("[Error] LoadScene by build index is not supported by the stand-in");
    }
}
