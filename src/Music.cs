/// <summary>
/// The music overlay takes the keyboard while it is up. Nothing in this client opens it, so
/// Active stays false; the input scripts still ask so the overlay can come back without them.
/// </summary>
public static class Music
{
    public static bool Active { get { return false; } }
}
