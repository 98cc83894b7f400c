using UnityEngine;

/// <summary>
///     Everything an arena scene needs, dropped in the scene by hand:
///
///       - the flag types of the two teams.
///       - the two SPAWN positions, which are the point a player is dropped on when
///         arriving in the arena.
///
///     Attached to an enabled object in the arena scene; OnEnable/OnDisable open and
///     close the match poller and the clock for the scene's lifetime.
/// </summary>
public class CTFConfig : MonoBehaviour
{
    [Header("Flags")]
    [Tooltip("prop_type of the red team's flag - the prefab name under Resources/Prefabs/Props, and the same string as the obvorio_props row you place with Tools > Map Objects.")]
    public string redFlagType = "FlagRed";

    [Tooltip("prop_type of the blue team's flag.")]
    public string blueFlagType = "FlagBlue";

    [Header("Spawns")]
    [Tooltip("Where red players appear, and where they come back after being killed.")]
    public Transform redSpawn;

    [Tooltip("Where blue players appear.")]
    public Transform blueSpawn;

    // The arena scene's own config.
    public static CTFConfig Current;

    /// <summary>
    /// OnEnable opens both the poller and the clock, but OnDisable shuts only the clock. CTFMatch
    /// shuts itself in its own Update once no config or waiting room is current.
    /// </summary>
    void OnEnable()
    {
        Current = this;
        CTFMatch.Open();
        CTFClock.Open();
    }

    void OnDisable()
    {
        // Cleared only by the config that is still current, so swapping scenes
        // cannot wipe the next arena's registration behind it.
        if (Current != this)
            return;

        Current = null;
        CTFClock.Shut();
    }

    /// <summary>
    /// CTFMatch.Go raises pendingSpawn before it loads this scene, so Awake sees the flag on
    /// arrival.
    /// </summary>
    void Awake()
    {
        // Only a player sent here by the match gets placed at a base.
        if (!CTFMatch.pendingSpawn)
            return;

        // One shot: a second pass would drag the player back to the base.
        CTFMatch.pendingSpawn = false;

        Vector2 at = Spawn(CTFMatch.pendingSide);

        // Both the saved position and the live position get the base, so a reload of the saved
        // position lands there too.
        Globals.g_pos_x_save = at.x;
        Globals.g_pos_y_save = at.y;
        Globals.g_pos_dir_save = "down";

        Globals.g_pos_x = at.x;
        Globals.g_pos_y = at.y;
    }

    public Vector2 Spawn(TeamZone.Side side)
    {
        // Any side other than Blue, None included, uses the red spawn.
        Transform point = side == TeamZone.Side.Blue ? blueSpawn : redSpawn;

        // With no spawn assigned, the config object's own position is used.
        if (point != null)
            return point.position;

        return transform.position;
    }

    // The flag a side must CARRY to score (i.e. the enemy one), and the side's own flag.
    public string CarryableFlag(TeamZone.Side side)
    {
        // Blue carries the red flag. Red, and None, carry the blue one.
        return side == TeamZone.Side.Blue ? redFlagType : blueFlagType;
    }

    public string OwnFlag(TeamZone.Side side)
    {
        return side == TeamZone.Side.Blue ? blueFlagType : redFlagType;
    }

    void OnDrawGizmos()
    {
        Draw(redSpawn, TeamZone.Colour(TeamZone.Side.Red));
        Draw(blueSpawn, TeamZone.Colour(TeamZone.Side.Blue));
    }

    static void Draw(Transform t, Color c)
    {
        if (t == null)
            return;

        Gizmos.color = c;
        Gizmos.DrawWireSphere(t.position, 0.5f);
        Gizmos.DrawLine(t.position + Vector3.down * 0.5f, t.position + Vector3.up * 0.5f);
    }
}
