using UnityEngine;

/// <summary>
/// One esc can only mean one thing: a handler that uses the key calls Eat(),
/// and every other handler checks Eaten and ignores the key for the rest of
/// that frame.
/// </summary>
public static class Escape
{
    /// <summary>
    /// Only the current frame counts; the mark expires by itself on the next frame.
    /// </summary>
    public static void Eat()
    {
        eatenOn = Time.frameCount;
    }

    public static bool Eaten { get { return eatenOn == Time.frameCount; } }

    /// <summary>
    /// -1 never matches a real frame count, so nothing is eaten at start.
    /// </summary>
    private static int eatenOn = -1;
}
