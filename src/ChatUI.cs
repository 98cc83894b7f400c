using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws the shared chat: one input bar while typing, and above it the
/// message log, shown while Chat.LogOpen is set. The input string lives in
/// Chat; this is only how it looks. Both use the game's own dialog box art
/// from Resources/UI.
/// </summary>
public class ChatUI : MonoBehaviour
{
    private const float RefW = 640f, RefH = 480f;
    private const float BarH = 32f;      // the input bar's height, in game pixels
    private const float LogW = 640f, LogH = 118f;
    private const float LogFromBottom = 0f;
    // Lines in the log are this much tighter than Label's full-size leading.
    private const float LogLineSpacing = -10f;
    private const float BarPad = 10f;
    private const float BarTextRaise = 0.5f;
    private const float NoLimit = 32767f;           // effectively unlimited width and height

    private RectTransform bar, log, barClip;
    private TextMeshProUGUI barText, logText;

    /// <summary>
    /// Runs before the first scene loads, so the chat canvas exists in every scene without being
    /// placed by hand; DontDestroyOnLoad keeps it across scene changes.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        GameObject go = new GameObject("ChatUI");
        go.AddComponent<ChatUI>();
        DontDestroyOnLoad(go);
    }

    private void Awake()
    {
        Canvas c = gameObject.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorting order 500 draws the chat above the dialogue canvas, which uses 460.
        c.sortingOrder = 500;
        CanvasScaler s = gameObject.AddComponent<CanvasScaler>();
        s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(RefW, RefH);
        // Matching height fully means one game pixel is screen height / 480, whatever the aspect
        // ratio; the bar spans the full width, while the log stays 640 units wide and centred.
        s.matchWidthOrHeight = 1f;

        bar = Panel("Bar", "UI/barre_dialogue");
        bar.anchorMin = new Vector2(0f, 0f);
        bar.anchorMax = new Vector2(1f, 0f);
        bar.pivot = new Vector2(0.5f, 0f);
        bar.offsetMin = new Vector2(0f, 0f);
        bar.offsetMax = new Vector2(0f, BarH);

        // The clip rect is the bar minus BarPad on each side, so the text never runs under the bar
        // art's edges.
        barClip = Panel("BarClip", null);
        barClip.SetParent(bar, false);
        barClip.anchorMin = new Vector2(0f, 0f);
        barClip.anchorMax = new Vector2(1f, 1f);
        barClip.offsetMin = new Vector2(BarPad, 0f);
        barClip.offsetMax = new Vector2(-BarPad, 0f);
        barClip.gameObject.AddComponent<RectMask2D>();     // clips to its rect

        // The label is anchored to the clip's left edge with zero width; Update gives it the real
        // width each frame.
        barText = Label(barClip, TextAlignmentOptions.MidlineLeft);
        barText.rectTransform.anchorMin = new Vector2(0f, 0f);
        barText.rectTransform.anchorMax = new Vector2(0f, 1f);
        barText.rectTransform.pivot = new Vector2(0f, 0.5f);
        barText.rectTransform.offsetMin = new Vector2(0f, 0f);
        barText.rectTransform.offsetMax = new Vector2(0f, 0f);
        // Overflow stops TMP from wrapping or truncating the draft, so the whole line is laid out
        // and the mask does the clipping.
        barText.overflowMode = TextOverflowModes.Overflow;

        log = Panel("Log", "UI/barredialogue");
        log.anchorMin = new Vector2(0.5f, 0f);
        log.anchorMax = new Vector2(0.5f, 0f);
        log.pivot = new Vector2(0.5f, 0f);
        log.anchoredPosition = new Vector2(0f, LogFromBottom);
        log.sizeDelta = new Vector2(LogW, LogH);
        logText = Label(log, TextAlignmentOptions.TopLeft);
        logText.lineSpacing = LogLineSpacing;
        logText.rectTransform.offsetMin = new Vector2(14f, BarPad);
        logText.rectTransform.offsetMax = new Vector2(-14f, -12f);

        // Both start hidden; Update shows them from Chat's state every frame.
        bar.gameObject.SetActive(false);
        log.gameObject.SetActive(false);
    }

    /// A child panel showing the sprite at Resources/`art`.
    /// `art` null gets a bare RectTransform with no image.
    private RectTransform Panel(string name, string art)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        if (art == null)
        {
            return go.GetComponent<RectTransform>();
        }
        Image image = go.AddComponent<Image>();
        image.raycastTarget = false;
        Sprite sprite = Resources.Load<Sprite>(art);
        if (sprite != null)
        {
            // Point filtering keeps the pixel art sharp when the canvas scales it up; this changes
            // the shared texture for every user of that sprite.
            sprite.texture.filterMode = FilterMode.Point;
            image.sprite = sprite;
        }
        else
        {
            Debug.LogWarning("[ChatUI] no sprite at Resources/" + art);
            // A missing sprite still gets a translucent black panel, so the text stays readable.
            image.color = new Color(0f, 0f, 0f, 0.8f);
        }
        return go.GetComponent<RectTransform>();
    }

    private TextMeshProUGUI Label(RectTransform parent, TextAlignmentOptions align)
    {
        GameObject go = new GameObject("Text");
        go.transform.SetParent(parent, false);
        TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
        UiText.Apply(t);
        t.color = Color.white;
        t.alignment = align;
        t.raycastTarget = false;
        // Rich text is off, so tags typed into chat show as literal text.
        t.richText = false;
        RectTransform rt = t.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return t;
    }

    private void Update()
    {
        // Update can run before Awake has built the panels; nothing is drawn until then.
        if (bar == null)
        {
            return;
        }
        bar.gameObject.SetActive(Chat.Typing);
        if (Chat.Typing)
        {
            barText.text = Chat.Draft;
            // The text is at least as wide as the clip; with a left pivot it
            // sits at 0 when it fits and slides left past the edge when it
            // does not, so the end of the line stays visible.
            float line = barText.GetPreferredValues(Chat.Draft, NoLimit, NoLimit).x;
            float clip = barClip.rect.width;
            // Example: a 900-unit line in a 600-unit clip gets width 900 and x = 600 - 900 = -300,
            // so its right end lines up with the clip's right edge.
            barText.rectTransform.sizeDelta = new Vector2(Mathf.Max(line, clip), barText.rectTransform.sizeDelta.y);
            barText.rectTransform.anchoredPosition = new Vector2(Mathf.Min(0f, clip - line), BarTextRaise);
        }

        // An empty log stays hidden even when LogOpen is set.
        bool logOpen = Chat.LogOpen && Chat.Log.Count > 0;
        log.gameObject.SetActive(logOpen);
        if (!logOpen)
        {
            return;
        }
        // The log sits right above the input bar while typing.
        log.anchoredPosition = new Vector2(0f, LogFromBottom + (Chat.Typing ? BarH : 0f));
        // Newest at the bottom. The scroll position picks the newest message
        // shown; older ones are added above it as long as the wrapped text
        // still fits the box's line count.
        int depth = Chat.MaxScroll - Chat.Scroll;                  // 0 newest .. MaxScroll oldest
        // Clamping keeps a stale Scroll from indexing outside the log.
        int newest = Mathf.Clamp(Chat.Log.Count - 1 - depth, 0, Chat.Log.Count - 1);
        System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
        for (int i = newest; i >= 0; i--)
        {
            shown.Insert(0, Chat.Log[i]);
            int wrapped = WrappedLines(string.Join("\n", shown));
            // Five wrapped lines fill the box; going past five with more than one message drops
            // the oldest again. A single message that wraps past five lines is still kept whole.
            if (wrapped > Chat.LogLines && shown.Count > 1)
            {
                shown.RemoveAt(0);                                 // the oldest one no longer fits: stop
                break;
            }
            // Exactly five lines is full, so no older message is tried.
            if (wrapped >= Chat.LogLines)
            {
                break;
            }
        }
        // WrappedLines overwrote the label while measuring, so the final text is set again here.
        logText.text = string.Join("\n", shown);
    }

    // How many lines TMP actually wraps the given log text into.
    int WrappedLines(string text)
    {
        logText.text = text;
        // Forcing the mesh update makes textInfo.lineCount reflect the new text within this frame.
        logText.ForceMeshUpdate(false, false);
        return logText.textInfo.lineCount;
    }
}
