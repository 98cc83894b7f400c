using UnityEngine;

/// <summary>
/// Makes this GameObject's layers alpha with each other while every layer keeps drawing with its own
/// alpha channel, so what is on top remains fully visible on its own - and the layer under it still
/// shows through it, exactly where the sprite is transparent.
/// </summary>
public class GroupAlpha : MonoBehaviour
{
    /// <summary>
    /// The character's layers, TOP FIRST - this is literally what covers what. Skeleton is last on
    /// purpose: it is the bare body, Head and Body are the full glamour, so the only skeleton left showing
    /// should be the face.
    ///
    /// <para>
    /// Head is ABOVE Hairstyle because a hat covers hair. Swap the two if a hat should sit behind a
    /// fringe instead - it is the whole of that decision. Anything not listed is left completely alone
    /// (Hitbox, PlayerName).
    /// </para>
    /// </summary>
    [Tooltip("The character's layers, TOP FIRST - this is literally what covers what. Skeleton is last on purpose: it is the bare body, Head and Body are the full glamour, so the only skeleton left showing should be the face.\n\nHead is ABOVE Hairstyle because a hat covers hair. Swap the two if a hat should sit behind a fringe instead - it is the whole of that decision. Anything not listed is left completely alone (Hitbox, PlayerName).")]
    public string[] layersTopFirst = { "Weapon", "Head", "Hairstyle", "Body", "Skeleton" };
    /// <summary>Reference values must be unique per live material.</summary>
    static int nextStencilRef = 1;
    /// <summary>The material made for this character; Unity does not collect it, so it goes with him.</summary>
    Material material;
    /// <summary>
    /// Runs once per character. Every renderer found gets one shared material carrying its own
    /// stencil reference, so the layers of one character mask each other but not another
    /// character's.
    /// </summary>
    void Awake()
    {
        var shader = Resources.Load<Shader>("Shaders/CharacterGroupAlpha");
        // Without the shader nothing is changed, and the renderers keep whatever material they
        // had.
        if (shader == null || !shader.isSupported)
        {
            Debug.LogError("[GroupAlpha] CharacterGroupAlpha missing or failed to compile - layers will show through each other.", this);
            return;
        }
        var parts = Parts();
        if (parts.Count == 0)
        {
            Debug.LogError("[GroupAlpha] none of " + string.Join(", ", layersTopFirst) + " found as direct children.", this);
            return;
        }
        // One new material per character, so the stencil reference set next is not shared with any
        // other character.
        material = new Material(shader);
        material.SetFloat("_StencilRef", NextRef());
        foreach (var r in parts) r.sharedMaterial = material;
        // Sorting orders are reassigned after the material swap, so the shader sees the layers in
        // the listed order.
        Order(parts);
    }
    void OnDestroy()
    {
        if (material != null) Destroy(material);
    }
    /// <summary>
    /// Returns the renderers in layersTopFirst order. Names that are missing, nested deeper, or
    /// lacking a SpriteRenderer are skipped.
    /// </summary>
    System.Collections.Generic.List<SpriteRenderer> Parts()
    {
        var parts = new System.Collections.Generic.List<SpriteRenderer>();
        foreach (var name in layersTopFirst)
        {
            var child = transform.Find(name);
            if (child == null) continue;
            var r = child.GetComponent<SpriteRenderer>();
            if (r != null) parts.Add(r);
        }
        return parts;
    }
    /// <summary>
    /// Keeps the set of sorting orders already in use but hands them out again in list order,
    /// lowest first. For example, orders 5, 2, 9 on Weapon, Head, Body become 2, 5, 9.
    /// </summary>
    static void Order(System.Collections.Generic.List<SpriteRenderer> parts)
    {
        var sortings = new System.Collections.Generic.List<int>();
        foreach (var r in parts) sortings.Add(r.sortingOrder);
        sortings.Sort();
        for (var i = 0; i < parts.Count; i++)
            parts[i].sortingOrder = sortings[i];
    }
    /// <summary>
    /// Cycles through 1..255, which is the range of an 8-bit stencil buffer, and skips 0. The 256th
    /// character reuses 1.
    /// </summary>
    static int NextRef()
    {
        var value = nextStencilRef;
        nextStencilRef = nextStencilRef >= 255 ? 1 : nextStencilRef + 1;
        return value;
    }
}
