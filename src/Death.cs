/// <summary>
/// Coming back from being down (the revival portal calls it).
/// </summary>
public static class Death
{
    public static void Revive()
    {
        Globals.currentHP = Globals.maxHP;
        Globals.alive = true;
        // Saved at once, so a logout right after does not bring the player back down.
        if (NetSync.instance != null) NetSync.instance.PersistNow();
    }
}
