using DG.Tweening;
using UnityEngine;

/// <summary>
/// The little number over whoever just got hurt: it rises, fades and goes.
/// Spawns a GameObject per hit with its own tiny script, so a second hit on
/// the same target while the first is still rising restarts nothing.
/// Digits come from the chiffres atlas; the colour row climbs with the
/// damage, one row per DamagePerRow points, up to the last colour row.
/// </summary>
public class DamageNumber : MonoBehaviour
{
    private const float Duration = 0.9f;
    private const float RisePixels = 22f;
    private const float Scale = 0.5f;            // half size
    private const float FadeInFraction = 0.1f;   // 0.9 * 0.1  = 0.09
    private const float SolidUntil = 0.75f;      // 0.9 * 0.75 = 0.675
    private const float HeadGapPixels = 4f;
    private const float EmptyHeadroomPixels = 14f;  // empty space at the top of the sprite canvases
    private const int DamagePerRow = 50;  // damage points per colour row
    private const int SortingOrder = 100;

    private static Sprite[] digits;

    public static void Show(Transform owner, int damage)
    {
        // Zero and negative damage show no number.
        if (owner == null || damage <= 0) return;

        // Nothing new is spawned while the player lies dead.
        if (!Globals.alive)
        {
            return;
        }

        if (digits == null) digits = Chiffres.All();
        // At least one full row of digit sprites is needed, since Build reads digits[0] for sizes.
        if (digits == null || digits.Length < Chiffres.PerRow) return;

        GameObject go = new GameObject("Damage " + damage);
        // DOMoveY in Float starts from transform.position, so the position must be set before
        // Build runs.
        go.transform.position = SpawnPoint(owner);   // position before Add - Build reads where it starts
        go.AddComponent<DamageNumber>().Build(damage);
    }

    // Just above the top of what the target's sprite renderers draw, less
    // the empty headroom at the top of the sprite canvases.
    private static Vector3 SpawnPoint(Transform owner)
    {
        SpriteRenderer[] renderers = owner.GetComponentsInChildren<SpriteRenderer>();
        // 16 is used only if no renderer has a sprite, in which case the fallback position one
        // unit up is used anyway.
        float ppu = 16f;
        bool any = false;
        Bounds b = new Bounds(owner.position, Vector3.zero);
        foreach (SpriteRenderer r in renderers)
        {
            if (r == null || r.sprite == null) continue;
            ppu = r.sprite.pixelsPerUnit;
            // The first bounds are copied rather than encapsulated into the starting bounds at the
            // owner's position, which would stretch the box down to the pivot.
            if (!any) { b = r.bounds; any = true; }
            else b.Encapsulate(r.bounds);
        }
        if (!any)
        {
            return owner.position + Vector3.up;
        }
        float head = b.max.y - EmptyHeadroomPixels / ppu;
        // A sprite shorter than the headroom would put the head below its bottom; it is clamped to
        // the bottom.
        if (head < b.min.y) head = b.min.y;
        return new Vector3(b.center.x, head + HeadGapPixels / ppu, 0f);
    }

    private void Build(int damage)
    {
        // source pixels -> transform scale
        transform.localScale = Vector3.one * Scale;

        // One colour row per DamagePerRow points, up to the last colour row;
        // the digits are centred on the point the number popped at.
        int row = Mathf.Clamp((damage - 1) / DamagePerRow, 0, Chiffres.LastColourRow);
        string text = damage.ToString();
        float cellPx = digits[0].pixelsPerUnit;
        // Every digit is spaced by the width of sprite 0, so all cells are assumed to be that
        // wide.
        float advance = digits[0].rect.width / cellPx;
        for (int i = 0; i < text.Length; i++)
        {
            Sprite sp = Chiffres.Digit(row, text[i] - '0');
            if (sp == null) continue;
            GameObject g = new GameObject(text[i].ToString());
            g.transform.SetParent(transform, false);
            // Offsets centre the string: with 3 digits they are -1, 0 and +1 advances.
            g.transform.localPosition = new Vector3((i - (text.Length - 1) / 2f) * advance, 0f, 0f);
            SpriteRenderer r = g.AddComponent<SpriteRenderer>();
            r.sprite = sp;
            r.sortingOrder = SortingOrder;
        }

        // The rise is given in source pixels and converted to world units; the 0.5 scale does not
        // apply to a world-space move.
        Float(RisePixels / cellPx);
    }

    // Rises over the whole duration; each digit fades in, holds and fades
    // out, then the object is destroyed.
    private void Float(float rise)
    {
        transform.DOMoveY(transform.position.y + rise, Duration).SetEase(Ease.Linear).SetLink(gameObject);

        float fadeIn = Duration * FadeInFraction;
        // Example: fade in 0.09 s, hold 0.585 s, fade out 0.225 s, adding up to the full 0.9 s.
        float hold = Duration * SolidUntil - fadeIn;
        float fadeOut = Duration - fadeIn - hold;
        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>())
        {
            if (r == null) continue;
            Color c = r.color; c.a = 0f; r.color = c;
            // SetLink kills the tweens when the object is destroyed, so none touch a destroyed
            // renderer.
            Sequence s = DOTween.Sequence().SetLink(gameObject);
            s.Append(r.DOFade(1f, fadeIn).SetEase(Ease.Linear));
            s.AppendInterval(hold);
            s.Append(r.DOFade(0f, fadeOut).SetEase(Ease.OutQuad));
        }

        Destroy(gameObject, Duration);
    }
}
