using UnityEngine;

/// <summary>
/// Picks digit sprites from Resources/UI/chiffres by plain indices, each
/// colour row on its own: row r, digit d = r * PerRow + d. Each sprite's
/// index is the last '_'-separated token of its name. A missing sprite is
/// null.
/// </summary>
public static class Chiffres
{
    public const int PerRow = 10;
    public const int LastColourRow = 6;

    private static Sprite[] byIndex;

    public static Sprite Digit(int row, int digit)
    {
        Sprite[] all = All();
        if (all == null) { return null; }
        // Example: row 2, digit 7 gives index 27. A digit outside 0..9 reaches into another row
        // and is not rejected here.
        int i = row * PerRow + digit;
        return (i < 0 || i >= all.Length) ? null : all[i];
    }

    public static Sprite[] All()
    {
        // The table is built once per run; a failed load returns null and is tried again on the
        // next call.
        if (byIndex != null) { return byIndex; }
        Sprite[] all = Resources.LoadAll<Sprite>("UI/chiffres");
        if (all == null || all.Length == 0)
        {
            Debug.LogWarning("[Chiffres] no sprites at Resources/UI/chiffres");
            return null;
        }
        // index = last '_'-token (names may hold underscores of their own)
        byIndex = new Sprite[all.Length];
        foreach (Sprite s in all)
        {
            int cut = s.name.LastIndexOf('_');
            int idx;
            // Names without a trailing number, or with an index outside the array, are skipped, so
            // their slots stay null. Two names with the same index leave the later one.
            if (cut >= 0 && int.TryParse(s.name.Substring(cut + 1), out idx) && idx >= 0 && idx < byIndex.Length)
            {
                byIndex[idx] = s;
            }
        }
        return byIndex;
    }
}
