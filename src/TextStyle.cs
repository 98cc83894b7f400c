using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// This game's two typefaces, which come from two different packs. Everything that can carry a font
/// goes through here, so changing a face is one place.
/// </summary>
public static class TextStyle
{
    public const string PlayerName = "Fonts & Materials/PlayerName";
    public const string Bubble = "Fonts & Materials/BubbleText";

    static readonly Dictionary<string, Material> loaded = new Dictionary<string, Material>();

    /// <summary>Put the right typeface on a label. A missing material falls back to the font's own.</summary>
    public static void Apply(TMP_Text label, string path)
    {
        if (label == null) return;

        Material material;
        // A null material is cached as well, so the warning shows once per path.
        if (!loaded.TryGetValue(path, out material))
        {
            material = Resources.Load<Material>(path);
            loaded[path] = material;

            if (material == null) Debug.LogWarning("[TextStyle] no material at Resources/" + path + " - that text will use the font's default. It has to be inside a Resources folder to be loadable.");
        }

        // Skips the assignment when it would change nothing.
        if (material != null && label.fontSharedMaterial != material)
        {
            label.fontSharedMaterial = material;
        }
    }
}
