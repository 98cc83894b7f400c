/*
 * Draws a question box inside a parent panel and keeps it in one of two modes: a question over up
 * to three answers with a glove marking the answer, or a question over a typed answer. Build must
 * run first, since every other method uses the box, texts and glove it creates. Ask shows the
 * answers and glove and resets Picked to 0. Move then shifts Picked, and the caller reads it. Type
 * sets count to 0, so Move and Place do nothing until the next Ask.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bordered question box 'Objets' opens: "Jeter cet objet ?" over
/// three choices, or "Attribuer a quelle position ?" / "Quelle touche
/// pour activation ?" over a typed answer.
/// </summary>
public class MenuPrompt
{
    private const float Width = 566f;
    private const float Height = 118f;
    private const float CentreY = -40f;
    private const float Pad = 20f;
    private const float QuestionH = 34f;
    private const int ChoiceFontSize = 18;

    // The glove beside the chosen answer.
    private const float HandW = 32f;
    private const float HandH = 22f;
    private const float HandGap = 4f;
    private const float HandDrop = 2f;
    /// <summary>
    /// Passed as both width and height limits to GetPreferredValues, so the label's natural width
    /// is measured without a box constraining it.
    /// </summary>
    private const float NoLimit = 32767f;

    private RectTransform box;
    private TextMeshProUGUI question;
    private TextMeshProUGUI[] choices = new TextMeshProUGUI[3];
    private TextMeshProUGUI typed;
    private RectTransform hand;
    private int count;

    /// <summary>Which of the offered answers the glove is on.</summary>
    public int Picked { get; private set; }

    public void Build(RectTransform parent)
    {
        GameObject go = new GameObject("Prompt", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        box = go.GetComponent<RectTransform>();
        box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
        box.pivot = new Vector2(0.5f, 0.5f);
        box.sizeDelta = new Vector2(Width, Height);
        box.anchoredPosition = new Vector2(0f, CentreY);

        Image bg = go.AddComponent<Image>();
        bg.raycastTarget = false;
        Sprite s = Resources.Load<Sprite>("UI/barredialogue");
        if (s != null)
        {
            s.texture.filterMode = FilterMode.Point;
            bg.sprite = s;
        }
        else
        {
            Debug.LogWarning("[MenuPrompt] no sprite at Resources/UI/barredialogue");
            bg.color = new Color(0f, 0.2f, 0.6f, 0.95f);
        }

        question = Text(Pad, Pad, Width - 2 * Pad, QuestionH, TextAlignmentOptions.Center, ChoiceFontSize);
        // The typed line and the choice row share nearly the same band (60 and 62). Each mode
        // blanks the other's texts, so only one is seen at a time.
        typed = Text(Pad, 60, Width - 2 * Pad, QuestionH, TextAlignmentOptions.Center, ChoiceFontSize);

        // Splits the inner width into three equal cells: (566 - 2*20) / 3 is about 175.3 each.
        float cell = (Width - 2 * Pad) / 3f;
        for (int i = 0; i < choices.Length; i++)
        {
            choices[i] = Text(Pad + i * cell, 62, cell, QuestionH, TextAlignmentOptions.Center, ChoiceFontSize);
        }

        hand = MenuHand.Build(box, HandW, HandH);
        // The box stays hidden until Ask or Type turns it on.
        go.SetActive(false);
    }

    private TextMeshProUGUI Text(float x, float y, float w, float h, TextAlignmentOptions align, int size)
    {
        GameObject go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(box, false);
        RectTransform t = go.GetComponent<RectTransform>();
        t.anchorMin = t.anchorMax = new Vector2(0f, 1f);
        t.pivot = new Vector2(0f, 1f);
        t.sizeDelta = new Vector2(w, h);
        t.anchoredPosition = new Vector2(x, -y);
        TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
        UiText.Apply(tmp);
        tmp.fontSize = size;
        tmp.color = Color.white;
        tmp.alignment = align;
        tmp.raycastTarget = false;
        tmp.richText = false;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        return tmp;
    }

    /// <summary>A question with up to three answers; the glove starts on
    /// the first.</summary>
    public void Ask(string text, string[] options)
    {
        box.gameObject.SetActive(true);
        question.text = text;
        typed.text = "";
        // Only the first three options are shown; any extra are dropped, and unused cells are
        // blanked.
        count = Mathf.Min(options.Length, choices.Length);
        Picked = 0;
        for (int i = 0; i < choices.Length; i++)
        {
            choices[i].text = i < count ? options[i] : "";
        }
        hand.gameObject.SetActive(true);
        Place();
    }

    /// <summary>A question over a typed answer. Choices and glove are
    /// hidden.</summary>
    public void Type(string text, string entered)
    {
        box.gameObject.SetActive(true);
        question.text = text;
        // An empty entry shows "..." so the answer line never looks blank.
        typed.text = entered == "" ? "..." : entered;
        count = 0;
        foreach (TextMeshProUGUI c in choices) { c.text = ""; }
        hand.gameObject.SetActive(false);
    }

    public void Hide()
    {
        box.gameObject.SetActive(false);
    }

    /// <summary>Moves the glove one answer along, wrapping.</summary>
    public void Move(int by)
    {
        if (count < 1) { return; }
        // Adding count keeps a one-step move non-negative before the modulo, so with 3 answers,
        // moving -1 from 0 gives (0-1+3)%3 = 2.
        Picked = (Picked + by + count) % count;
        Place();
    }

    /// <summary>The glove sits in the gap to the left of the chosen label.</summary>
    private void Place()
    {
        if (count < 1) { return; }
        float cellW = (Width - 2 * Pad) / 3f;
        TextMeshProUGUI c = choices[Picked];
        float cellCentre = Pad + Picked * cellW + cellW / 2;
        float textW = c.GetPreferredValues(c.text, NoLimit, NoLimit).x;
        // The glove's left edge sits at the label's left edge minus its width and gap. For answer
        // 0 with a 120-wide label: 107.67 - 60 - 32 - 4 = 11.67. The floor of 2 keeps a wide label
        // from pushing the glove past the box edge.
        float x = Mathf.Max(2f, cellCentre - textW / 2 - HandW - HandGap);
        // The glove is centred on the choice row: 62 + (34-22)/2 + 2 = 70 down from the top, so y
        // is -70.
        hand.anchoredPosition = new Vector2(x, -(62f + (QuestionH - HandH) / 2 + HandDrop));
    }
}
