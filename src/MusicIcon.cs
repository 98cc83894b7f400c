using UnityEngine;

/// <summary>
/// Sliced sheets name their cells "sheet_0", "sheet_1"...; the number after the last '_' says
/// which cell a sprite is, whatever order LoadAll returned them in.
/// </summary>
public static class MusicIcon
{
    /// <returns>The cell number, or -1 when the name has none.</returns>
    public static int IndexOf(Sprite s)
    {
        if (s == null || s.name == null) { return -1; }
        int cut = s.name.LastIndexOf('_');
        int n;
        if (cut < 0 || !int.TryParse(s.name.Substring(cut + 1), out n) || n < 0) { return -1; }
        return n;
    }
}
