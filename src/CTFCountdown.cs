using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
///     The match countdown: 3, 2, 1 pop onto the screen for a second each, then the
///     fight is released together with the arena's music.
///
///     The numbers are sprites (depart_3 / depart_2 / depart_1 / depart_0 in
///     Resources/UI/depart), drawn on a canvas of their own.
/// </summary>
public class CTFCountdown : MonoBehaviour
{
    const float RefW = 640f;
    const float RefH = 480f;

    // Above CTFClock's 320, so both can be up at once.
    const int SortingOrder = 600;

    // Pop to a touch over 1x, settle back, hold a beat, then fade - the rebound
    // past 1x is what makes it read as a pop and not just a fade-in.
    const float Overshoot = 1.12f;
    const float PopSeconds = 0.32f;
    const float FadeSeconds = 0.18f;
    const float GoHold = 0.5f;

    static CTFCountdown instance;

    // True until the last number has gone: the input gate that a closing loading
    // screen reopens leaves the fight frozen meanwhile.
    public static bool Holding => instance != null && !instance.released;
    bool released;

    Image number;
    static Sprite[] sheet;

    // "go" fires the instant the fight unfreezes, after the last number.
    // A second call while one is still running is dropped, not stacked.
    public static void Play(int seconds, Action go)
    {
        // No countdown to show: still run the release.
        if (seconds <= 0)
        {
            if (go != null)
                go();

            return;
        }

        // This also covers the final "depart_0" beat, because instance is only cleared after it.
        if (instance != null)
            return;

        instance = new GameObject("CTFCountdown").AddComponent<CTFCountdown>();
        instance.StartCoroutine(instance.Run(seconds, go));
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

        GameObject holder = new GameObject("Number", typeof(RectTransform));
        holder.transform.SetParent(transform, false);

        number = holder.AddComponent<Image>();
        number.raycastTarget = false;
        number.preserveAspect = true;
        number.enabled = false;

        RectTransform rt = number.rectTransform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
    }

    IEnumerator Run(int seconds, Action go)
    {
        // The fight is frozen while the numbers run.
        Globals.canMove = false;
        Globals.canAttack = false;

        // At most three numbers are shown. With 5 seconds it shows 3, 2, 1 and releases after
        // about 3 s. With 2 seconds it shows 2, 1.
        int first = Mathf.Min(seconds, 3);

        for (int n = first; n >= 1; n--)
            yield return Beat("depart_" + n, 1f);

        // The release happens before the last sprite is shown, so "go" and the music start while
        // "depart_0" is still on screen.
        released = true;
        Globals.canMove = true;
        Globals.canAttack = true;

        if (go != null)
            go();

        yield return Beat("depart_0", 1f);

        // instance is cleared before Destroy, so a Play after this point starts a fresh countdown.
        instance = null;
        Destroy(gameObject);
    }

    IEnumerator Beat(string spriteName, float slot)
    {
        Sprite frame = Find(spriteName);

        // A missing sprite still takes the whole slot, so the timing of the numbers does not
        // change.
        if (frame == null)
        {
            yield return new WaitForSeconds(slot);
            yield break;
        }

        // The previous beat's tweens must not land on top of the new one.
        number.DOKill();
        number.rectTransform.DOKill();

        number.sprite = frame;
        number.enabled = true;
        number.SetNativeSize();

        Transform rt = number.rectTransform;
        rt.localScale = Vector3.zero;
        SetAlpha(1f);

        // The pop is split 70/30: 0.224 s up to 1.12x, then 0.096 s back down to 1x.
        rt.DOScale(Vector3.one * Overshoot, PopSeconds * 0.7f).SetEase(Ease.OutBack)
          .SetLink(gameObject);

        yield return new WaitForSeconds(PopSeconds * 0.7f);

        rt.DOScale(Vector3.one, PopSeconds * 0.3f).SetEase(Ease.OutQuad)
          .SetLink(gameObject);

        // With a 1 s slot the hold is 1 - 0.32 - 0.18 = 0.5 s, so the beat adds up to exactly 1 s.
        // If the slot is shorter than pop plus fade, the beat runs over it.
        float hold = slot - PopSeconds - FadeSeconds;

        if (hold > 0f)
            yield return new WaitForSeconds(PopSeconds * 0.3f + hold);
        else
            yield return new WaitForSeconds(PopSeconds * 0.3f);

        number.DOFade(0f, FadeSeconds).SetEase(Ease.InQuad)
              .SetLink(gameObject);

        yield return new WaitForSeconds(FadeSeconds);
    }

    void SetAlpha(float a)
    {
        Color c = number.color;
        c.a = a;
        number.color = c;
    }

    static Sprite Find(string name)
    {
        // The sprites are loaded once and cached for every later countdown.
        if (sheet == null)
            sheet = Resources.LoadAll<Sprite>("UI/depart");

        if (sheet == null || sheet.Length == 0)
        {
            Debug.LogWarning("[CTFCountdown] no sprites at Resources/UI/depart");
            return null;
        }

        foreach (Sprite s in sheet)
        {
            if (s != null && s.name == name)
                return s;
        }

        return null;
    }
}
