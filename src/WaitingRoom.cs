using UnityEngine;

/// <summary>
///     The CTF lobby, dropped in the lobby scene by hand: while it is enabled the
///     match poller runs and the ready boards are up.
/// </summary>
public class WaitingRoom : MonoBehaviour
{
    [Tooltip("Team against team: the ready boards show only then.")]
    public bool teams = true;

    [Tooltip("The blue team's name, on the left board.")]
    public string leftLabel = "Equipe bleue";

    [Tooltip("The red team's name, on the right board.")]
    public string rightLabel = "Equipe rouge";

    // The lobby scene's own room.
    public static WaitingRoom Current;

    void Awake()
    {
        // Only a player coming back from the arena is put in a room.
        if (!CTFMatch.pendingEntrance)
            return;

        // One shot, like the arena's spawn.
        CTFMatch.pendingEntrance = false;

        // Back in his own team's room; without a team, at the room's own spot.
        Vector3 at = transform.position;

        foreach (TeamZone zone in FindObjectsByType<TeamZone>(FindObjectsSortMode.None))
        {
            if (zone.side == CTFMatch.LastTeam)
                at = zone.transform.position;
        }

        Globals.g_pos_x = at.x;
        Globals.g_pos_y = at.y;
        Globals.g_pos_dir = "down";
    }

    void OnEnable()
    {
        Current = this;
        CTFMatch.Open();
        CTFReadyHUD.Open();
    }

    void OnDisable()
    {
        // Cleared only by the room that is still current, as CTFConfig does.
        if (Current != this)
            return;

        Current = null;
        CTFReadyHUD.Shut();
    }
}
