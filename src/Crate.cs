using UnityEngine;

/// <summary>
/// The local player hidden in a crate (the crate tool switches it). The drawing is the same
/// CrateBody that draws a boxed remote player, so both look alike.
/// </summary>
public static class Crate
{
    public static bool Active;

    /// <summary>Called every physics step by Movement, on or off, so leaving the crate shows the body again.</summary>
    public static void Draw(Transform player, string dir, int frame)
    {
        CrateBody body = player.GetComponent<CrateBody>();
        if (body == null)
        {
            // Nothing to undo before the first time in the crate.
            if (!Active) return;
            body = player.gameObject.AddComponent<CrateBody>();
        }
        body.Set(Active, dir, frame);
    }
}
