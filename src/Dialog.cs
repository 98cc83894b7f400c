using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// NPC dialogue window at the bottom of the screen, or a sign box. One
/// sentence per page: Confirm, X or Esc advances, and after the last page it
/// closes. Only one instance exists (DontDestroyOnLoad); movement and the
/// menu are locked while it is open.
/// </summary>
public class Dialog : MonoBehaviour
{
    private const float RefW = 640f, RefH = 480f;
    private const float BoxW = 640f, BoxH = 118f;
    private const float FromBottom = 0f;
    private const float SignW = 612f, SignH = 104f;
    private const float SignFromBottom = 40f;
    private const int SortingOrder = 460;

    private static Dialog instance;
    private static string[] pages;
    private static int page;
    private static int closedFrame = -1;
    /// <summary>
    /// The frame the dialog opened on is remembered, so that the key press that started it is not
    /// also read as "next page".
    /// </summary>
    private static int openedFrame = -1;       // the opening press does not advance the first page
    public static bool Open { get; private set; }           // open dialog is the modal state: movement stops
    /// <summary>
    /// True only on the frame Close ran, so callers can ignore the same key that closed the dialog.
    /// </summary>
    public static bool JustClosed { get { return Time.frameCount == closedFrame; } }  // closed this very frame

    private RectTransform box;
    private Image frame;
    private TextMeshProUGUI label;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        GameObject go = new GameObject("Dialog");
        go.AddComponent<Dialog>();
        DontDestroyOnLoad(go);
    }

    public static void Show(params string[] sentences)
    {
        OpenPages(false, sentences);
    }

    /// The sign box: same pages, same close keys, its own frame.
    public static void ShowSign(params string[] sentences)
    {
        OpenPages(true, sentences);
    }

    private static void OpenPages(bool sign, string[] sentences)
    {
        // Empty or null text never opens a box; a dialog already open is replaced, starting again
        // at page 0.
        if (instance == null || sentences == null || sentences.Length == 0)
        {
            return;
        }
        // Dress runs before Draw so the frame and alignment are right on the first frame shown.
        instance.Dress(sign);
        pages = sentences;
        page = 0;
        Open = true;
        openedFrame = Time.frameCount;
        instance.Draw();
    }

    public static void Close()
    {
        Open = false;
        closedFrame = Time.frameCount;
        // Pages are cleared here; Update reads them only while Open is set.
        pages = null;
        if (instance != null)
        {
            instance.box.gameObject.SetActive(false);
        }
        // Update locks movement and the menu while open; give both back.
        Globals.canMove = true;
        Globals.canOpenMenu = true;
    }

    private void Awake()
    {
        instance = this;
        Canvas c = gameObject.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        // 460 keeps dialogues under the chat canvas at 500.
        c.sortingOrder = SortingOrder;
        CanvasScaler s = gameObject.AddComponent<CanvasScaler>();
        s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(RefW, RefH);
        s.matchWidthOrHeight = 1f;

        GameObject bg = new GameObject("Box", typeof(RectTransform));
        bg.transform.SetParent(transform, false);
        box = bg.GetComponent<RectTransform>();
        box.anchorMin = box.anchorMax = new Vector2(0.5f, 0f);
        box.pivot = new Vector2(0.5f, 0f);
        box.anchoredPosition = new Vector2(0f, FromBottom);
        box.sizeDelta = new Vector2(BoxW, BoxH);
        frame = bg.AddComponent<Image>();                     // sprite set by Dress per box kind
        frame.raycastTarget = false;
        frame.color = Color.white;

        GameObject lg = new GameObject("Text", typeof(RectTransform));
        lg.transform.SetParent(box, false);
        label = lg.AddComponent<TextMeshProUGUI>();
        UiText.Apply(label);
        label.color = Color.white;
        label.alignment = TextAlignmentOptions.TopLeft;
        label.raycastTarget = false;
        label.richText = false;
        RectTransform rt = label.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(14f, 10f);
        rt.offsetMax = new Vector2(-14f, -12f);

        box.gameObject.SetActive(false);                      // Open is already false at boot
    }

    // Frame sprite, size, position and text alignment for a dialogue box or
    // a sign box.
    private void Dress(bool sign)
    {
        Sprite sp = Resources.Load<Sprite>(sign ? "UI/barredialoguebois" : "UI/barredialogue");
        if (sp != null) { sp.texture.filterMode = FilterMode.Point; frame.sprite = sp; }
        box.sizeDelta = sign ? new Vector2(SignW, SignH) : new Vector2(BoxW, BoxH);
        box.anchoredPosition = new Vector2(0f, sign ? SignFromBottom : FromBottom);
        label.alignment = sign ? TextAlignmentOptions.Center : TextAlignmentOptions.TopLeft;
    }

    private void Draw()
    {
        label.text = pages[page];
        box.gameObject.SetActive(true);
    }

    private void Update()
    {
        if (!Open)
        {
            return;
        }
        // The locks are set again every open frame, so other code clearing them does not free
        // movement.
        Globals.canMove = false;
        Globals.canOpenMenu = false;     // esc must not open the menu behind the dialog
        if (Time.frameCount == openedFrame)
        {
            return;   // the press that opened this does not advance it
        }
        if (!(Keys.Confirm || Keys.Pressed(Key.X) || Keys.Pressed(Key.Escape)))
        {
            return;
        }
        // Escape advances like Confirm, but it is also eaten so that no menu or back handler acts
        // on it.
        if (Keys.Pressed(Key.Escape))
        {
            Escape.Eat();   // esc is used here - no other handler may act on it this frame
        }
        page++;
        // Each step past the last page closes the dialog; a one-page dialog closes on the first
        // press.
        if (page < pages.Length)
        {
            Sfx.Play(gameObject, "Textnext", 1f);
            Draw();
            return;
        }
        Sfx.Play(gameObject, "Textend", 1f);
        Close();
    }
}
