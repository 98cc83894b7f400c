using UnityEngine;
using System.Collections;

/// <summary>
/// The little cloud-puff that marks the place a creature died. Three frames
/// out of the UI/proj1 sprite sheet, played once and gone, staying in place
/// rather than following the thing that died.
///
/// Built entirely in code, so the scene needs nothing placed in it. It is a
/// purely local effect: nothing about it is synchronised, which is why each
/// machine can fire its own.
/// </summary>
public class DeathPuff : MonoBehaviour
{
    static readonly string[] Frames = { "proj1_0", "proj1_1", "proj1_2" };

    /// <summary>Seconds each frame stays on screen.</summary>
    public static float FrameSeconds = 0.08f;

    const float Ppu = 32f;        // the scene's art is 32px-per-unit
    const int Order = 5;          // in front of the enemies (3) and the player (2)
    const string Sheet = "UI/proj1";

    static Sprite[] sprites;

    /// <summary>
    /// pixelsX/pixelsY are game pixels from the given point, so a
    /// centre-pivoted creature can have its puff lifted onto its body.
    /// </summary>
    public static void Play(Vector2 where, float pixelsX, float pixelsY)
    {
        if (!Load()) return;
        where.x += pixelsX / Ppu;
        where.y += pixelsY / Ppu;

        GameObject go = new GameObject("DeathPuff");
        go.transform.position = new Vector3(where.x, where.y, 0);
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprites[0];
        sr.sortingOrder = Order;
        DeathPuff puff = go.AddComponent<DeathPuff>();
        // The coroutine runs on the new object itself, so destroying it ends the animation cleanly
        // and nothing outside needs to hold a reference.
        puff.StartCoroutine(puff.Run(sr));
    }

    // cut out of the sheet once and reused for every later puff
    static bool Load()
    {
        // A failed first load leaves a non-null array with an empty slot 0, so later calls return
        // false without loading or warning again.
        if (sprites != null) return sprites[0] != null;

        sprites = new Sprite[Frames.Length];
        Sprite[] all = Resources.LoadAll<Sprite>(Sheet);
        if (all == null || all.Length == 0)
        {
            Debug.LogWarning("[DeathPuff] nothing at Resources/" + Sheet);
            return false;
        }

        for (int i = 0; i < Frames.Length; i++)
        {
            for (int j = 0; j < all.Length; j++)
                if (all[j].name == Frames[i]) { sprites[i] = all[j]; break; }
            // A missing later frame only warns; Run keeps the previous frame on screen for that
            // slot instead of blanking.
            if (sprites[i] == null) Debug.LogWarning("[DeathPuff] no sprite named " + Frames[i] + " in " + Sheet);
        }
        return sprites[0] != null;
    }

    IEnumerator Run(SpriteRenderer sr)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            // Each slot still waits FrameSeconds even when its sprite is missing, so the puff's
            // length stays three frames.
            if (sprites[i] != null) sr.sprite = sprites[i];
            yield return new WaitForSeconds(FrameSeconds);
        }
        Destroy(gameObject);
    }
}
