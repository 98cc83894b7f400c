/*
 * Shows the match's remaining time as sprite digits on a screen-space overlay canvas, created once
 * through the static Open and destroyed by Shut. Each frame, Update reads the shared
 * CTFMatch.State and shows the digit row only while that state is "running" with startsIn at zero
 * or below. It turns the seconds into a minutes-plus-two-digit-seconds string and picks a colour
 * row, then calls Rebuild only when either differs from what was last drawn. Rebuild reuses a
 * growing pool of Image children, hides the spare ones and centres the digits with a gap before
 * the seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     The match clock - MM:SS counting down.
///
///     Drawn with digit sprites on its own 640x480 canvas at the top of the screen.
///     The last minute switches to a different colour row so it reads as urgent.
/// </summary>
public class CTFClock : MonoBehaviour
{
    /// <summary>
    /// With matchWidthOrHeight set to 1, the canvas scales by screen height against this reference
    /// size.
    /// </summary>
    const float RefW = 640f;
    const float RefH = 480f;

    const float DigitW = 15f;
    const float DigitH = 18f;
    const float SeparatorGap = 0.6f;
    const float TopMargin = 10f;

    const int SortingOrder = 320;

    // From this many seconds left the clock is read as urgent.
    const int PanicSeconds = 60;
    const int CalmRow = 0;
    const int PanicRow = 6;

    static CTFClock instance;

    RectTransform row;
    readonly List<Image> digits = new List<Image>();
    string shown = "";
    /// <summary>
    /// -1 matches no real row, so the first running frame always rebuilds.
    /// </summary>
    int shownRow = -1;

    public static void Open()
    {
        if (instance != null)
            return;

        instance = new GameObject("CTFClock").AddComponent<CTFClock>();
    }

    public static void Shut()
    {
        if (instance == null)
            return;

        Destroy(instance.gameObject);
        // Clearing the reference lets a later Open build a fresh clock.
        instance = null;
    }

    void Awake()
    {
        Canvas canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = SortingOrder;

        CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(RefW, RefH);
        scaler.matchWidthOrHeight = 1f;

        GameObject holder = new GameObject("Digits", typeof(RectTransform));
        holder.transform.SetParent(transform, false);
        row = holder.GetComponent<RectTransform>();
        row.anchorMin = new Vector2(0.5f, 1f);
        row.anchorMax = new Vector2(0.5f, 1f);
        row.pivot = new Vector2(0.5f, 1f);
        row.anchoredPosition = new Vector2(0f, -TopMargin);
        row.sizeDelta = new Vector2(75f, DigitH);
    }

    void Update()
    {
        CTFState state = CTFMatch.State;

        // A running match whose startsIn is still above zero keeps the clock hidden.
        bool running = state != null && state.state == "running" && state.startsIn <= 0;

        if (row.gameObject.activeSelf != running)
            row.gameObject.SetActive(running);

        if (!running)
            return;

        int seconds = state.secondsLeft;
        // For example, 125 seconds gives "2" + "05" = "205"; from 600 seconds on, the string has
        // four characters.
        string text = (seconds / 60).ToString() + (seconds % 60).ToString("00");
        int colour = ColourRow(seconds);

        if (text == shown && colour == shownRow)
            return;

        shown = text;
        shownRow = colour;
        Rebuild(text, colour);
    }

    static int ColourRow(int secondsLeft)
    {
        // The test is inclusive, so exactly 60 seconds left already uses the panic row.
        return secondsLeft <= PanicSeconds ? PanicRow : CalmRow;
    }

    void Rebuild(string text, int colour)
    {
        // The pool only grows; when the text gets shorter, the extra images are disabled below.
        while (digits.Count < text.Length)
            digits.Add(NewDigit());

        // A small gap where the colon was, so the form is MM:SS and not MMSS.
        float x = -((text.Length + SeparatorGap) * DigitW) / 2f + DigitW / 2f;

        for (int i = 0; i < digits.Count; i++)
        {
            if (i >= text.Length)
            {
                digits[i].enabled = false;
                continue;
            }

            if (i == text.Length - 2)
                x += SeparatorGap * DigitW;

            Sprite frame = Chiffres.Digit(colour, text[i] - '0');
            // A digit with no sprite is hidden rather than drawn as a blank image.
            digits[i].enabled = frame != null;
            digits[i].sprite = frame;
            digits[i].rectTransform.anchoredPosition = new Vector2(x, 0f);

            x += DigitW;
        }
    }

    Image NewDigit()
    {
        GameObject go = new GameObject("Digit", typeof(RectTransform));
        go.transform.SetParent(row, false);

        Image image = go.AddComponent<Image>();
        image.raycastTarget = false;

        RectTransform rt = image.rectTransform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(DigitW, DigitH);

        return image;
    }
}
