/*
 * Animates a two-part flame by swapping the sprites of two child renderers, Top and Bottom. Start
 * finds both children, loads every sprite in the sheet, turns the frame names into sprite arrays
 * and sets the sorting order, then starts Burn. Burn steps both renderers together every
 * frameSeconds and loops forever. A missing child or an empty sheet logs a warning and disables
 * the component before Burn can start.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The flame: two children, Top and Bottom, cycled through a row of Resources
/// tiles in tile order. Nothing is scaled or tinted.
/// </summary>
public class Foyer : MonoBehaviour
{
    [Tooltip("The sheet under Resources/ holding the flame tiles.")]
    public string sheet = "Chipsets/Interieure 1";
    public string[] topFrames = { "Interieure 1_123", "Interieure 1_153", "Interieure 1_183", "Interieure 1_213" };
    public string[] bottomFrames = { "Interieure 1_124", "Interieure 1_154", "Interieure 1_184", "Interieure 1_214" };
    [Tooltip("Seconds each frame is held.")]
    public float frameSeconds = 0.2f;
    [Tooltip("Fixed sorting order for both tiles - always less than 3, the lowest value the player-anchored bucket scheme ever uses (see the class doc on RemotePlayerV2 - 3/4/5 is a FIRM, global convention, unlike Floor/Wall/Above's per-map numbers), so this can never accidentally draw over a character no matter which map it is dropped into.")]
    public int order = 2;

    private SpriteRenderer top, bottom;
    private Sprite[] topSprites;
    private Sprite[] bottomSprites;

    void Start()
    {
        Transform t = transform.Find("Top"), b = transform.Find("Bottom");
        if (t == null || b == null)
        {
            Debug.LogWarning("[Foyer] needs a child named Top and one named Bottom.", this);
            enabled = false;
            return;
        }
        top = t.GetComponent<SpriteRenderer>();
        bottom = b.GetComponent<SpriteRenderer>();

        // Frames are matched by exact sprite name within this sheet, so a renamed slice leaves a
        // null slot instead of failing.
        Sprite[] all = Resources.LoadAll<Sprite>(sheet);
        if (all == null || all.Length == 0)
        {
            Debug.LogWarning("[Foyer] nothing at Resources/" + sheet, this);
            enabled = false;
            return;
        }
        topSprites = Find(all, topFrames);
        bottomSprites = Find(all, bottomFrames);
        top.sortingOrder = order;
        bottom.sortingOrder = order;

        StartCoroutine(Burn());
    }

    /// <summary>
    /// Each picked[i] lines up with names[i]. The first sprite with that name wins, and a name with
    /// no match stays null and is logged.
    /// </summary>
    private static Sprite[] Find(Sprite[] all, string[] names)
    {
        Sprite[] picked = new Sprite[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            foreach (Sprite s in all) { if (s.name == names[i]) { picked[i] = s; break; } }
            if (picked[i] == null)
            {
                Debug.LogWarning("[Foyer] no sprite named " + names[i]);
            }
        }
        return picked;
    }

    private IEnumerator Burn()
    {
        int frame = 0;
        while (true)
        {
            // A null slot leaves the renderer on its previous sprite for that step instead of
            // blanking it.
            if (frame < topSprites.Length && topSprites[frame] != null) { top.sprite = topSprites[frame]; }
            if (frame < bottomSprites.Length && bottomSprites[frame] != null) { bottom.sprite = bottomSprites[frame]; }
            yield return new WaitForSeconds(frameSeconds);
            // The cycle length comes from topFrames alone. With four top frames, frame runs 0, 1,
            // 2, 3, 0. Extra bottomFrames entries are never shown, and a shorter bottomFrames
            // holds its last sprite for the remaining steps.
            if (++frame >= topSprites.Length) { frame = 0; }
        }
    }
}
