using UnityEngine;
using TMPro;

/// <summary>
/// A name that never scales with the camera's zoom.
///
/// <para>
/// A <i>World Space</i> canvas does scale with it - every pixel is a world unit,
/// so zooming the camera changes the name's size. A <i>Screen Space - Overlay</i>
/// canvas is sized by the canvas itself, so the camera's orthographic size cannot
/// touch it.
/// </para>
///
/// <para>
/// The catch is that Overlay is not parented in the scene, so it cannot sit above
/// the character. It is pinned to it in code each frame instead, using
/// <c>pos = ScreenCenter + (target + Height - cameraCenter) * (screenHeight / (2 * size))</c>.
/// </para>
/// </summary>
[DefaultExecutionOrder(1000)]
public class NameTag : MonoBehaviour
{
    /// <summary>
    /// Offset of the name from the character's position, in world units. Positive goes up.
    /// </summary>
    public static float Height = -1.3f;

    /// <summary>
    /// Reference resolution for the CanvasScaler. Matching height makes a 480-pixel-tall screen
    /// scale 1:1.
    /// </summary>
    const float RefW = 640f;
    const float RefH = 480f;

    /// <summary>
    /// Sort this nonzero. Screen-space UI orders only against other canvases, so a
    /// 0 here would land in whatever order the scene happens to draw things.
    /// </summary>
    const int SortingOrder = 350;
    const float FontSize = 19.5f;

    // Shared by everyone - one overlay, one text object per remote or local character.
    static Canvas canvas;

    TextMeshProUGUI label;
    bool wanted;
    
    public void Show(string who, bool visible)
    {
        // An empty name counts as not wanted, so the label is hidden and never built.
        wanted = visible && !string.IsNullOrEmpty(who);

        if (!wanted)
        {
            if (label != null) label.enabled = false;
            return;
        }

        // The label is built lazily on the first visible Show, so a hidden tag creates no objects.
        if (label == null && !Build()) return;

        // Text is assigned only when it differs, which avoids a TMP re-layout every frame.
        if (label.text != who) label.text = who;
        label.enabled = true;
    }

    bool Build()
    {
        if (canvas == null)
        {
            var go = new GameObject("NameTags");
            // The shared canvas survives scene loads. Labels are destroyed individually in
            // OnDestroy.
            DontDestroyOnLoad(go);
            canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = SortingOrder;

            var scaler = go.AddComponent<UnityEngine.UI.CanvasScaler>();
            scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(RefW, RefH);
            scaler.matchWidthOrHeight = 1f;   // match height
        }

        var labelObject = new GameObject("Name", typeof(RectTransform));
        labelObject.transform.SetParent(canvas.transform, false);

        label = labelObject.AddComponent<TextMeshProUGUI>();
        label.fontSize = FontSize;
        label.color = Color.white;

        label.alignment = TextAlignmentOptions.Center;
        label.raycastTarget = false;        // must never eat a click meant for the game
        label.richText = false;             // a name may contain < and >
        TextStyle.Apply(label, TextStyle.PlayerName);

        // TMP's RectTransform is in UI units, NOT world-space units.
        var rt = label.rectTransform;
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(200f, 20f);

        return true;
    }

    void LateUpdate()
    {
        // Runs late, with execution order 1000, so positions are read after the movement for this
        // frame.
        if (label == null || !wanted) return;

        var cam = Camera.main;
        if (cam == null || !cam.orthographic) return;

        // Screen pixels per world unit.
        float scale = Screen.height / (2f * cam.orthographicSize);

        // ScreenCenter + rel * scale. Positive Height goes up.
        Vector3 world = transform.position + Vector3.up * Height;
        var rect = label.rectTransform;
        // Offsets are measured from MainCamera.Pos rather than cam.transform. A height of -1.3
        // places the tag 62.4 pixels below the character at that scale.
        rect.position = new Vector3(
            Screen.width * 0.5f + (world.x - MainCamera.Pos.x) * scale,
            Screen.height * 0.5f + (world.y - MainCamera.Pos.y) * scale,
            0f);
    }

    void OnDestroy()
    {
        if (label != null) Destroy(label.gameObject);
    }
}
