using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The yes/no box: a question over Oui and Non. The arrows move the glove, Confirm answers, X or
/// Escape is Non. Oui runs the action given to Ask. Made once and kept across scenes; movement
/// and the menu are locked while it is up.
/// </summary>
// After Attack (0), which reads the same confirm press: a box this press answers is still up when
// Attack looks, so the press does not go on to open it again.
[DefaultExecutionOrder(470)]
public class MatchPrompt : MonoBehaviour
{
    private const float RefW = 640f, RefH = 480f;
    private const float BoxW = 640f, BoxH = 118f;
    private const int SortingOrder = 465;
    private const float Pad = 20f;
    private const float QuestionH = 34f;
    private const float AnswerY = 62f, AnswerH = 34f;
    private static readonly float[] AnswerX = { 200f, 380f };
    private const float HandW = 32f, HandH = 22f, HandGap = 38f, HandDrop = 2f;

    public static bool Open { get; private set; }
    private static MatchPrompt instance;
    private static Action onYes, onNo;
    // The press that asked does not also answer.
    private static int openedFrame = -1;

    private RectTransform box;
    private RectTransform hand;
    private TextMeshProUGUI question;
    private int picked;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        Open = false;
        GameObject go = new GameObject("MatchPrompt");
        instance = go.AddComponent<MatchPrompt>();
        DontDestroyOnLoad(go);
    }

    /// <summary>Asks; Oui runs yes, and Non (or backing out) runs no when one is given.</summary>
    public static void Ask(string text, Action yes, Action no = null)
    {
        if (instance == null) { return; }
        onYes = yes;
        onNo = no;
        Open = true;
        openedFrame = Time.frameCount;
        instance.picked = 0;
        instance.question.text = text;
        instance.box.gameObject.SetActive(true);
        instance.PlaceHand();
    }

    private void Awake()
    {
        Canvas c = gameObject.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = SortingOrder;
        CanvasScaler s = gameObject.AddComponent<CanvasScaler>();
        s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(RefW, RefH);
        s.matchWidthOrHeight = 1f;

        // At the bottom of the screen, where the dialog box stands.
        GameObject go = new GameObject("Box", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        box = go.GetComponent<RectTransform>();
        box.anchorMin = box.anchorMax = new Vector2(0.5f, 0f);
        box.pivot = new Vector2(0.5f, 0f);
        box.sizeDelta = new Vector2(BoxW, BoxH);
        Image bg = go.AddComponent<Image>();
        bg.raycastTarget = false;
        Sprite sp = Resources.Load<Sprite>("UI/barredialogue");
        if (sp != null) { sp.texture.filterMode = FilterMode.Point; bg.sprite = sp; }
        else { bg.color = new Color(0f, 0.2f, 0.6f, 0.95f); }

        question = Text(Pad, Pad, BoxW - 2 * Pad, TextAlignmentOptions.Center);
        Text(AnswerX[0], AnswerY, 100f, TextAlignmentOptions.Left).text = "Oui";
        Text(AnswerX[1], AnswerY, 100f, TextAlignmentOptions.Left).text = "Non";
        hand = MenuHand.Build(box, HandW, HandH);
        go.SetActive(false);
    }

    private TextMeshProUGUI Text(float x, float y, float w, TextAlignmentOptions align)
    {
        GameObject go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(box, false);
        RectTransform t = go.GetComponent<RectTransform>();
        t.anchorMin = t.anchorMax = new Vector2(0f, 1f);
        t.pivot = new Vector2(0f, 1f);
        t.sizeDelta = new Vector2(w, QuestionH);
        t.anchoredPosition = new Vector2(x, -y);
        TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
        UiText.Apply(tmp);
        tmp.color = Color.white;
        tmp.alignment = align;
        tmp.raycastTarget = false;
        tmp.richText = false;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        return tmp;
    }

    private void Update()
    {
        if (!Open) { return; }
        // Set again every frame while up, as the dialog box does.
        Globals.canMove = false;
        Globals.canOpenMenu = false;
        if (Time.frameCount == openedFrame || Chat.Typing) { return; }

        if (Keys.LeftPressed || Keys.RightPressed || Keys.UpPressed || Keys.DownPressed)
        {
            picked = 1 - picked;
            Sfx.Play(gameObject, "cursor", 1f);
            PlaceHand();
        }
        if (Keys.Confirm) { Answer(picked == 0); }
        else if (Keys.Pressed(Key.X) || Keys.Pressed(Key.Escape))
        {
            Escape.Eat();
            Answer(false);
        }
    }

    private void Answer(bool yes)
    {
        Action then = yes ? onYes : onNo;
        onYes = onNo = null;
        Open = false;
        box.gameObject.SetActive(false);
        Globals.canMove = true;
        Globals.canOpenMenu = true;
        Sfx.Play(gameObject, yes ? "select" : "cancel", 1f);
        if (then != null) { then(); }
    }

    private void PlaceHand()
    {
        hand.anchoredPosition = new Vector2(AnswerX[picked] - HandGap, -(AnswerY + (AnswerH - HandH) / 2f + HandDrop));
    }
}
