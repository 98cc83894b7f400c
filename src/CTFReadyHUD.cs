using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The lobby's readiness boards: each team's name in the team's colour and whether it is ready.
/// Shown in the waiting room only, on its own screen canvas.
/// </summary>
public class CTFReadyHUD : MonoBehaviour
{
    const float RefW = 640f, RefH = 480f;
    const float PanelW = 130f, Margin = 8f;
    const int FontSize = 15;
    const int SortingOrder = 310;

    TextMeshProUGUI leftText, rightText;

    /// <summary>The one board set.</summary>
    static CTFReadyHUD instance;

    /// <summary>Builds the boards; if they are already up, nothing happens.</summary>
    public static void Open()
    {
        if (instance != null) return;
        // Awake runs inside AddComponent, so the boards exist before Open returns.
        instance = new GameObject("CTFReadyHUD").AddComponent<CTFReadyHUD>();
    }

    /// <summary>Takes the boards down; if they are not up, nothing happens.</summary>
    public static void Shut()
    {
        if (instance == null) return;
        Destroy(instance.gameObject);
        // Destroy takes effect at frame end; clearing the field now lets Open build a fresh set in
        // the same frame.
        instance = null;
    }

    void Awake()
    {
        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high order keeps the boards above overlay canvases with lower sorting orders.
        canvas.sortingOrder = SortingOrder;

        var scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(RefW, RefH);
        // A weight of 1 scales by height alone, so on a 1080-tall screen every unit is 2.25 pixels
        // and the 130-wide panels keep their size relative to the screen height.
        scaler.matchWidthOrHeight = 1f;               // match height: 480 tall, whatever the width

        leftText = Corner("Left", true);
        rightText = Corner("Right", false);
    }

    /// <summary>One corner board: its own black panel with white text on it.</summary>
    TextMeshProUGUI Corner(string name, bool onLeft)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);

        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(onLeft ? 0f : 1f, 0f);      // a bottom corner
        rt.anchorMax = new Vector2(onLeft ? 0f : 1f, 0f);
        rt.pivot = new Vector2(onLeft ? 0f : 1f, 0f);
        rt.anchoredPosition = new Vector2(onLeft ? Margin : -Margin, Margin);
        rt.sizeDelta = new Vector2(PanelW, 44f);

        var bg = go.AddComponent<Image>();                    // the panel, so the text reads on any background
        bg.color = new Color(0f, 0f, 0f, 0.55f);
        // Neither panel nor text takes raycasts, so clicks pass through to the UI beneath.
        bg.raycastTarget = false;

        var textGo = new GameObject("Text", typeof(RectTransform));
        textGo.transform.SetParent(rt, false);
        var text = textGo.AddComponent<TextMeshProUGUI>();
        text.fontSize = FontSize;
        text.color = Color.white;
        text.alignment = onLeft ? TextAlignmentOptions.Left : TextAlignmentOptions.Right;
        text.raycastTarget = false;
        text.richText = true;                                 // the label coloured, the count not

        RectTransform r = text.rectTransform;
        r.anchorMin = Vector2.zero;
        r.anchorMax = Vector2.one;
        r.offsetMin = new Vector2(8f, 6f);
        r.offsetMax = new Vector2(-8f, -6f);

        return text;
    }

    void Update()
    {
        WaitingRoom room = WaitingRoom.Current;
        CTFState state = CTFMatch.State;

        // The lobby, and only the lobby: no boards without teams to show, none once a match is on.
        bool show = room != null && room.teams && (state == null || state.state == "waiting");
        // Both panels are toggled together, so the left panel's active flag stands for the pair;
        // SetActive runs only when the wanted state changes, not every frame.
        if (leftText.transform.parent.gameObject.activeSelf != show)
        {
            leftText.transform.parent.gameObject.SetActive(show);
            rightText.transform.parent.gameObject.SetActive(show);
        }
        // Hidden boards are not refreshed; the text is rebuilt the first frame they show again.
        if (!show) return;

        // the ready value per board: 0 while there is no match state
        leftText.text = Line(room.leftLabel, state == null ? 0 : state.blueReady, TeamZone.Side.Blue);
        rightText.text = Line(room.rightLabel, state == null ? 0 : state.redReady, TeamZone.Side.Red);
    }

    // --- the team's name with its ready line: "V Pret (3)" / "X Pas pret" ---
    static string Line(string label, int ready, TeamZone.Side side)
    {
        // ToHtmlStringRGB drops alpha, giving the six hex digits the colour tag expects.
        string tag = "<color=#" + ColorUtility.ToHtmlStringRGB(TeamZone.Colour(side)) + ">" + label + "</color>";
        // A positive value shows the green ready line with the number in brackets, e.g. 3 gives "V
        // Pret (3)"; zero or below shows the red "Pas pret".
        return ready > 0 ? tag + "\n<color=#5FD35F>V</color> Pret (" + ready + ")" : tag + "\n<color=#D35F5F>X</color> Pas pret";
    }
}
