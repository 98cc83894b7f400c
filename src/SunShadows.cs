using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sun you can see, lined up to what Day/Night is doing.
///
/// Two layers, kept on purpose. A long distance shadow on the ground - a slanted
/// silhouette of every upright thing under the chosen layers. And the shadow each
/// object casts where it stands, which is the layer's own art; use Layered Sprite
/// Renderer and turn Shadow Casting Mode to 2D Skinned Mesh, or the drop shadows
/// around the world will not light up with the sun.
///
/// Location never matters to the magnitude: 25% at 13:00 and 00:00, and 0 at 13:30
/// and 00:30.
/// </summary>
public class SunShadows : MonoBehaviour
{
    public const string LayerName = "ShadowCaster";

    public const string SolidLayerName = "ShadowSolid";
    public const string ArtLayerName = "ShadowArt";

    static readonly int SunId = Shader.PropertyToID("_SunShadow");
    static readonly int TintId = Shader.PropertyToID("_SunShadowTint");
    static readonly int MaskId = Shader.PropertyToID("_ShadowMask");
    static readonly int RectId = Shader.PropertyToID("_ShadowMaskRect");
    static readonly int StepId = Shader.PropertyToID("_SunShadowStep");
    static readonly int CastId = Shader.PropertyToID("_SunShadowSolidCast");

    [Header("Look")]
    public Color tint = new Color(0.16f, 0.14f, 0.26f, 0.5f);

    /// <summary>World units, at sunrise and sunset, either side of straight down.</summary>
    public float maxLean = 1.4f;

    /// <summary>At noon - shadows are short but never zero, there is always some sun.</summary>
    public float noonDrop = 0.35f;

    /// <summary>Near dusk and dawn, where Daylight has dropped out.</summary>
    public float duskDrop = 1.3f;

    [Header("Cost")]
    /// <summary>2 = half resolution, 4 is a quarter. The mask is never over a million texels.</summary>
    public int maskDivider = 2;

    /// <summary>
    /// Ground solids also cut the sprite masks, so even objects without
    /// HeightShadow come out as shadow behind and pale shadow in front.
    /// </summary>
    public bool solidCasts = true;

    public bool shadowCharacters = true;

    [Header("Debug")]
    public bool showMask;

    Camera main;
    Camera masker;
    bool hasArt;
    RenderTexture mask;
    SpriteRenderer quad;

    /// <summary>
    /// Where, and how wide, the mask was last photographed. The mask is only a
    /// subtraction target, so it only needs taking when the sun or the camera
    /// moves - not every frame, which would redraw every wall in the game.
    /// </summary>
    Vector2 shot;
    float shotSize;
    bool shotTaken;

    // Solid ground - walls, buildings, everything with the layer on it - is turned
    // into one colour, the tint's alpha. The mask's second bit marks that fill;
    // per object characters use HeightShadow instead.
    static Material solidFill;
    Renderer[] solids = new Renderer[0];
    Material[] solidWas = new Material[0];

    // OBVORIO/SunShadowGround: draws the shadow decals as themselves, and fills the
    // source itself everywhere else - never a see-through hole through the world.
    static Material ground;

    // The layers the main camera was turned off for, so they can be put back.
    int hiddenSolid = -1;
    int hiddenArt = -1;

    /// <summary>
    /// Solids are swapped to the fill material before the first Apply, so the first mask is taken
    /// with the fill in place.
    /// </summary>
    void OnEnable()
    {
        Art();
        Solid();
        Apply();
    }

    /// <summary>Whether there is any art to photograph, and so whether to bother.</summary>
    void Art()
    {
        hasArt = false;

        int layer = LayerMask.NameToLayer(ArtLayerName);
        if (layer < 0) return;

        // Only checked on enable; art placed on the layer afterwards is not seen until the
        // component is re-enabled.
        Renderer[] renderers = Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].gameObject.layer != layer) continue;

            hasArt = true;
            return;
        }
    }

    /// <summary>The ground, walls and buildings, as the one solids shader.</summary>
    void Solid()
    {
        int layer = LayerMask.NameToLayer(SolidLayerName);
        if (layer < 0) return;

        Shader shader = Shader.Find("OBVORIO/SunShadowSolid");
        if (shader == null) return;

        if (solidFill == null)
        {
            solidFill = new Material(shader);
            solidFill.name = "Sun shadow solid";
        }

        List<Renderer> list = new List<Renderer>();
        Renderer[] renderers = Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].gameObject.layer != layer) continue;
            list.Add(renderers[i]);
        }

        solids = list.ToArray();
        solidWas = new Material[solids.Length];

        for (int i = 0; i < solids.Length; i++)
        {
            // Original materials are kept in step with solids so OnDisable can restore each one by
            // index.
            solidWas[i] = solids[i].sharedMaterial;
            solids[i].sharedMaterial = solidFill;
        }
    }

    void OnDisable()
    {
        Shader.SetGlobalVector(SunId, Vector4.zero);
        Shader.SetGlobalTexture(MaskId, Texture2D.blackTexture);

        for (int i = 0; i < solids.Length; i++)
        {
            // Skips renderers destroyed while enabled; their saved material is simply dropped.
            if (solids[i] != null) solids[i].sharedMaterial = solidWas[i];
        }
        solids = new Renderer[0];
        solidWas = new Material[0];

        if (main != null && hiddenSolid >= 0) main.cullingMask |= 1 << hiddenSolid;
        if (main != null && hiddenArt >= 0) main.cullingMask |= 1 << hiddenArt;
        hiddenSolid = -1;
        hiddenArt = -1;

        Free();
    }

    void LateUpdate()
    {
        Apply();
    }

    /// <summary>The whole day, as the shader wants it.</summary>
    void Apply()
    {
        if (main == null) main = Camera.main;
        if (main == null)
        {
            Shader.SetGlobalVector(SunId, Vector4.zero);
            return;
        }

        // The same signed progress Daylight uses, so 12:45 and 00:45 agree:
        // -1 at the end of the morning, 1 at the end of the evening.
        float elapsed = GameClock.SecondsIntoHour;
        // Times from 57 minutes onward wrap to negative, so 00:58 reads as -120 seconds and clamps
        // to progress 0 with the morning.
        if (elapsed >= 3420f) elapsed -= 3600f;
        // Progress reaches 1 at 35 minutes: at 17:30 (1050 s) it is 0.5, so arc is 1, lean is 0
        // and drop is noonDrop.
        float progress = Mathf.Clamp01(elapsed / 2100f);

        float arc = Mathf.Sin(progress * Mathf.PI);

        // Leaning over toward either horizon as the sun comes up and goes down.
        float lean = Mathf.Lerp(-maxLean, maxLean, progress);

        // Short at noon, long when the sun is low.
        float drop = Mathf.Lerp(duskDrop, noonDrop, arc);

        // Lean is negated, so a morning lean of -maxLean pushes the shadow to positive x.
        Vector2 offset = new Vector2(-lean, drop);

        float daylight = GameClock.Daylight;
        Shader.SetGlobalColor(TintId, tint);
        Shader.SetGlobalFloat(CastId, solidCasts ? 1f : 0f);

        bool masked = Mask();
        // The z component zeroes the shadow strength whenever there is no mask, so the shader
        // draws nothing rather than an uncut tint.
        Shader.SetGlobalVector(SunId, new Vector4(offset.x, offset.y, masked ? daylight : 0f, masked && shadowCharacters ? 1f : 0f));

        Ground(masked);
    }

    /// <summary>
    /// Photographs the shadow casters' art from above, to cut holes out of the
    /// shadow. With no layer at all there is nothing to cut and nothing to say.
    /// </summary>
    bool Mask()
    {
        int layer = LayerMask.NameToLayer(LayerName);
        if (layer < 0 && !hasArt)
        {
            // Nothing to cast and nothing to chop, so the ground quad stays off -
            // left on, it would cover the whole world in tint, which is just the
            // overlay back again.
            Debug.LogWarning("[Shadows] no layer called " + LayerName + " - make one in Project Settings > Tags and Layers, then put Wall and Above on it. Or paint a silhouette with Tools > Helper > Export Shadow Mask and put it on ShadowArt instead.", this);
            return false;
        }

        // One mask pixel is a fixed slice of world, wherever the camera sits, so
        // the casters' art slides a pixel at a time underneath it instead of
        // shimmering while the camera moves by a fraction of one.
        float texel = main.orthographicSize * 2f / main.pixelHeight * Mathf.Max(1, maskDivider);
        // Mask pixels per world unit, rounded to a whole number: at orthographic size 5, 1080
        // pixels high and divider 2, texel is about 0.0185 and scale is 54.
        int scale = Mathf.Max(1, Mathf.RoundToInt(1f / texel));
        float px = 1f / scale;

        // The mask has to cover the shadow's reach, both to either side and below.
        float margin = Mathf.Max(Mathf.Abs(maxLean), Mathf.Max(Mathf.Abs(noonDrop), Mathf.Abs(duskDrop))) + 2f;
        float extra = main.orthographicSize + margin;

        float halfHeight = extra;
        float halfWidth = halfHeight * main.aspect;

        // Snapped to the mask's own grid, so a caster crossing a pixel edge is the
        // only thing that changes - never the grid moving under it.
        Vector2 centre = new Vector2(
            Mathf.Round(main.transform.position.x / px) * px,
            Mathf.Round(main.transform.position.y / px) * px);

        // Both sizes are at least 1, so a zero-height viewport still gets a valid texture.
        int width = Mathf.Max(1, Mathf.RoundToInt(halfWidth * 2f / px));
        int height = Mathf.Max(1, Mathf.RoundToInt(halfHeight * 2f / px));

        // Whatever the covered area works out to is the truth; keep the world-space
        // size to match it, or the mask drifts out of register with the camera.
        halfWidth = width * px * 0.5f;
        halfHeight = height * px * 0.5f;

        if (mask != null)
        {
            // Covered by width now so that a viewport whose aspect changes - the
            // Game view tab widening - remakes the mask instead of stretching it.
            if (mask.width != width || mask.height != height) FreeMask();
        }

        if (mask == null)
        {
            mask = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
            mask.filterMode = FilterMode.Point;
            mask.wrapMode = TextureWrapMode.Clamp;
            mask.name = "Shadow mask";
            mask.Create();
            shotTaken = false;
        }

        int solidLayer;
        int artLayer;

        if (masker == null)
        {
            GameObject go = new GameObject("Shadow mask camera");
            go.transform.SetParent(transform, false);
            go.hideFlags = HideFlags.HideAndDontSave;

            masker = go.AddComponent<Camera>();
            masker.orthographic = true;
            masker.clearFlags = CameraClearFlags.SolidColor;
            masker.backgroundColor = new Color(0f, 0f, 0f, 0f);
            masker.allowHDR = false;
            masker.allowMSAA = false;
            masker.enabled = false; // rendered by hand, once per cast
            shotTaken = false;
        }

        solidLayer = LayerMask.NameToLayer(SolidLayerName);
        artLayer = LayerMask.NameToLayer(ArtLayerName);

        // The casters' art, then - when the user has one - what they drew, since
        // that is the one they chose over the silhouette.
        masker.cullingMask = hasArt ? 0 : 1 << layer;
        if (solidLayer >= 0)
        {
            if (!hasArt) masker.cullingMask |= 1 << solidLayer;

            // Seen from below, the main camera would draw the whole world over its own shadow.
            main.cullingMask &= ~(1 << solidLayer);
            hiddenSolid = solidLayer;
        }

        if (artLayer >= 0)
        {
            masker.cullingMask |= 1 << artLayer;
            main.cullingMask &= ~(1 << artLayer);
            hiddenArt = artLayer;
        }

        masker.targetTexture = mask;
        // The snapped size, the one the shader's rect is given below.
        masker.orthographicSize = halfHeight;
        // Camera aspect is width over height; halfWidth over halfHeight follows the snapped size,
        // not the main camera's aspect.
        masker.aspect = halfWidth / halfHeight;
        masker.nearClipPlane = main.nearClipPlane;
        masker.farClipPlane = main.farClipPlane;
        masker.transform.rotation = main.transform.rotation;

        // Same height as the camera, so anything the 2D layer sorting puts between
        // the sun and the world is between the two renders the same way.
        masker.transform.position = new Vector3(centre.x, centre.y, main.transform.position.z);

        // Only when it would look different - the mask is a subtraction target, so
        // redrawing it every frame stalls the GPU on every wall and water tile.
        if (!shotTaken || shot != centre || !Mathf.Approximately(shotSize, extra))
        {
            masker.Render();
            shot = centre;
            shotSize = extra;
            shotTaken = true;
        }

        Shader.SetGlobalTexture(MaskId, mask);

        // x, y: centre. z, w: 1 / world size - covering both axes, or the mask
        // comes out stretched once the Game view is any shape but the build's.
        Shader.SetGlobalVector(RectId, new Vector4(centre.x, centre.y, 1f / (halfWidth * 2f), 1f / (halfHeight * 2f)));
        Shader.SetGlobalFloat(StepId, px);

        return true;
    }

    /// <summary>
    /// Fills the world with the shadow - over the fog - so each wall's decal is hidden in any
    /// flat region and still reads through the night darkness (whose shader is tinted back to transparent).
    /// </summary>
    void Ground(bool live)
    {
        if (!live)
        {
            if (quad != null) quad.enabled = false;
            return;
        }

        if (quad == null)
        {
            GameObject go = new GameObject("Shadow ground");
            go.transform.SetParent(transform, false);
            go.hideFlags = HideFlags.HideAndDontSave;

            quad = go.AddComponent<SpriteRenderer>();

            // 2D Light only acts on sprites it has been told about - without these,
            // night and cave darkness pass straight through the quad and no shadow shows.
            Texture2D white = Texture2D.whiteTexture;
            quad.sprite = Sprite.Create(white, new Rect(0f, 0f, white.width, white.height), new Vector2(0.5f, 0.5f), white.width);
            quad.sharedMaterial = GroundMaterial();
            // Sorted one below the default order so sprites at order 0 draw over the shadow fill.
            quad.sortingOrder = -1;
        }

        quad.enabled = true;

        // Bigger than any view, so the camera never catches its edge.
        float halfHeight = main.orthographicSize + 1f;
        float halfWidth = halfHeight * main.aspect;

        quad.transform.position = new Vector3(main.transform.position.x, main.transform.position.y, 0f);
        // Scale equals world size because the sprite is made with pixels-per-unit equal to its
        // width, making it one unit square.
        quad.transform.localScale = new Vector3(halfWidth * 2f, halfHeight * 2f, 1f);
    }

    /// <summary>One copy of the ground material, shared by every view.</summary>
    static Material GroundMaterial()
    {
        if (ground != null) return ground;

        Shader shader = Shader.Find("OBVORIO/SunShadowGround");
        if (shader == null)
        {
            Debug.LogWarning("[Shadows] OBVORIO/SunShadowGround not found. It lives in Assets/Resources/Shaders - if it is there, it failed to compile.");
            return null;
        }

        ground = new Material(shader);
        ground.name = "Sun shadow ground";
        return ground;
    }

    void OnGUI()
    {
        if (!showMask || mask == null) return;

        Rect view = new Rect(0f, 0f, Screen.width, Screen.height);

        // Cut-outs are transparent, the red under them shows. Holes read as white,
        // the blur makes whole walls flicker rather than becoming solid.
        Color was = GUI.color;
        GUI.color = Color.red;
        GUI.DrawTexture(view, Texture2D.whiteTexture);
        GUI.color = was;

        GUI.DrawTexture(view, mask, ScaleMode.StretchToFill, true);
        GUI.color = Color.white;
        GUI.Label(new Rect(10f, 10f, 600f, 40f), "SHADOW MASK  " + mask.width + "x" + mask.height + "   red = nothing standing   solid = casts   pale = blocks only");
        GUI.color = was;
    }

    void Free()
    {
        if (masker != null)
        {
            masker.targetTexture = null;
            // Destroy is deferred and only valid in play mode; in the editor the objects must go
            // immediately.
            if (Application.isPlaying) Destroy(masker.gameObject);
            else DestroyImmediate(masker.gameObject);
            masker = null;
        }

        if (quad != null)
        {
            if (Application.isPlaying) Destroy(quad.gameObject);
            else DestroyImmediate(quad.gameObject);
            quad = null;
        }

        FreeMask();
    }

    void FreeMask()
    {
        if (mask == null) return;

        // Points the global at black before release so no shader samples a freed texture.
        Shader.SetGlobalTexture(MaskId, Texture2D.blackTexture);
        mask.Release();
        // Release frees only the GPU memory; the texture object itself is destroyed too.
        if (Application.isPlaying) Destroy(mask);
        else DestroyImmediate(mask);
        mask = null;
        shotTaken = false;
    }
}
