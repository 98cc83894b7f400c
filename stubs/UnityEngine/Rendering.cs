// Stand-in for Unity's rendering, camera, audio and tilemap types: they keep their values, nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7 }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteTileMode { Continuous, Adaptive }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        static Texture2D white, black;
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "UnityWhite" };
        public static Texture2D blackTexture => black ??= new Texture2D(4, 4) { name = "UnityBlack" };
        /// <summary>
        /// SetPixel and Apply store nothing here, unlike Unity, which writes and uploads the pixel
        /// data.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool IsCreated() => created;
        bool created;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        public bool Create() => created = true;
        public void Release() => created = false;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Rect textureRect => rect;
        public float pixelsPerUnit { get; internal set; } = 32f;
        public Vector2 pivot { get; internal set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0),
                                           new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
        // pivot is given in 0..1 as in Unity and kept in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture?.name ?? "" };
    }

    public class Shader : Object
    {
        public static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();
        static readonly List<string> ids = new List<string>();
        public bool isSupported => true;
        /// <summary>
        /// Every name yields a new shader in this stub, unlike Unity, which returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { int i = ids.IndexOf(name); if (i < 0) { ids.Add(name); i = ids.Count - 1; } return i; }
        static string N(int id) => id >= 0 && id < ids.Count ? ids[id] : "#" + id;
        public static void SetGlobalVector(int id, Vector4 v) => Globals[N(id)] = v;
        public static void SetGlobalVector(string n, Vector4 v) => Globals[n] = v;
        public static void SetGlobalTexture(int id, Texture t) => Globals[N(id)] = t;
        public static void SetGlobalTexture(string n, Texture t) => Globals[n] = t;
        public static void SetGlobalColor(int id, Color c) => Globals[N(id)] = c;
        public static void SetGlobalColor(string n, Color c) => Globals[n] = c;
        public static void SetGlobalFloat(int id, float f) => Globals[N(id)] = f;
        public static void SetGlobalFloat(string n, float f) => Globals[n] = f;
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        /// <summary>
        /// The colour is not copied, so the copy keeps white, unlike Unity, which copies every
        /// property of the source material.
        /// </summary>
        public Material(Material m) { shader = m.shader; name = m.name; foreach (var kv in m.Values) Values[kv.Key] = kv.Value; }
        public void SetFloat(string n, float f) => Values[n] = f;
        public void SetInt(string n, int i) => Values[n] = i;
        public void SetVector(string n, Vector4 v) => Values[n] = v;
        public void SetColor(string n, Color c) => Values[n] = c;
        public void SetTexture(string n, Texture t) => Values[n] = t;
        public float GetFloat(string n) => Values.TryGetValue(n, out var v) && v is float f ? f : 0f;
        /// <summary>
        /// This stub answers true for any name, unlike Unity, which checks the shader's properties.
        /// </summary>
        public bool HasProperty(string n) => true;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// The shared material is returned and replaced directly. In Unity, reading material makes
        /// a per-renderer copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>
        /// This counts as visible whenever the renderer is enabled and its object is active. Unity
        /// needs some camera to actually render it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = sprite.bounds; Vector3 s = transform.lossyScale;
                Vector3 sz = drawMode == SpriteDrawMode.Simple ? b.size : (Vector3)size;
                return new Bounds(transform.position + Vector3.Scale(b.center, s), new Vector3(Math.Abs(sz.x * s.x), Math.Abs(sz.y * s.y), 0));
            }
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        float? aspectSet;
        public float aspect { get => aspectSet ?? (float)Screen.width / Screen.height; set => aspectSet = value; }
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int cullingMask { get; set; } = -1;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public void Render() { }
        public static Camera main
        {
            get
            {
                var cams = FindObjectsByType<Camera>(FindObjectsSortMode.None).Where(c => c.enabled).ToList();
                // Unity's Camera.main finds only an enabled camera tagged MainCamera and gives
                // null if there is none. This stub also accepts the name "Main Camera" and falls
                // back to any enabled camera.
                return cams.FirstOrDefault(c => c.gameObject.name == "Main Camera" || c.gameObject.tag == "MainCamera") ?? cams.FirstOrDefault();
            }
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            // Only an unrotated orthographic view is handled here, with orthographicSize as half
            // the visible height. Perspective cameras and rotation are ignored.
            Vector3 c = transform.position; float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3((p.x - c.x) / w * pixelWidth + pixelWidth / 2f, (p.y - c.y) / h * pixelHeight + pixelHeight / 2f, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position; float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3(c.x + (p.x - pixelWidth / 2f) / pixelWidth * w, c.y + (p.y - pixelHeight / 2f) / pixelHeight * h, p.z + c.z);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Every clip played by any source, in order: what a run "heard".</summary>
        public static readonly List<string> Heard = new List<string>();
        public AudioClip clip { get; set; }
        public AudioClip lastPlayed;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop or Pause, unlike Unity, where it turns false when a clip
        /// that does not loop ends.
        /// </summary>
        public void Play() { if (clip != null) { lastPlayed = clip; Heard.Add(clip.name); isPlaying = true; } }
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) { lastPlayed = c; Heard.Add(c.name); } }
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
        public static void DrawCube(Vector3 c, Vector3 s) { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect r, Texture t) { }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend = true) { }
        public static void Label(Rect r, string text) { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object { }
    public class Tile : TileBase { public Sprite sprite { get; set; } }

    // Cells of 1 unit: a cell is (floor(x), floor(y)) of the local position.
    public class Tilemap : Component
    {
        readonly Dictionary<Vector3Int, TileBase> cells = new Dictionary<Vector3Int, TileBase>();
        public Vector3 cellSize => Vector3.one;
        public void SetTile(Vector3Int cell, TileBase tile = null) { if (tile == null && cells.ContainsKey(cell)) cells.Remove(cell); else cells[cell] = tile ?? new Tile(); }
        public void SetTile(Vector3Int cell) => cells[cell] = new Tile();
        public bool HasTile(Vector3Int cell) => cells.ContainsKey(cell);
        public TileBase GetTile(Vector3Int cell) => cells.TryGetValue(cell, out var t) ? t : null;
        public void ClearAllTiles() => cells.Clear();
        public Vector3Int WorldToCell(Vector3 world)
        {
            Vector3 p = world - transform.position;
            return new Vector3Int((int)Math.Floor(p.x), (int)Math.Floor(p.y), 0);
        }
        public Vector3 CellToWorld(Vector3Int c) => transform.position + new Vector3(c.x, c.y, 0);
        public Bounds localBounds
        {
            get
            {
                if (cells.Count == 0) return new Bounds();
                var b = new Bounds(); bool first = true;
                foreach (var c in cells.Keys)
                {
                    var cb = new Bounds(new Vector3(c.x + 0.5f, c.y + 0.5f, 0), new Vector3(1, 1, 0));
                    if (first) { b = cb; first = false; } else b.Encapsulate(cb);
                }
                return b;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }
}
