using UnityEngine;

/// <summary>
///     Where a flag gets you a point.
///     A player of this zone's side who walks in holding a flag scores for that side,
///     once per cooldown, and only while the match is running.
/// </summary>
public class CaptureZone : MonoBehaviour
{
    // Fired after a point, so whatever is listening can react to the capture.
    public static System.Action OnCapture;

    [Tooltip("prop_type of the flag that scores here - the prefab name under Resources/Prefabs/Props. Leave empty to accept any flag.")]
    public string flagType = "";

    [Tooltip("Which side scores when a flag is brought here.")]
    public TeamZone.Side side = TeamZone.Side.Red;

    [Tooltip("Played on a capture. Something short - the match music keeps going underneath.")]
    public string sound = "";

    // At most one point per second while the flag stays inside the box.
    const float Cooldown = 1f;

    /// <summary>
    /// -99 keeps the cooldown from blocking the first capture just after start-up.
    /// </summary>
    float lastScoredAt = -99f;

    /// <summary>
    /// Scores mirror the server's last answer and are 0 before any answer arrives. A capture only
    /// shows up here after a later answer.
    /// </summary>
    public static int RedScore  => CTFMatch.State != null ? CTFMatch.State.redScore  : 0;
    public static int BlueScore => CTFMatch.State != null ? CTFMatch.State.blueScore : 0;

    void OnTriggerStay2D(Collider2D other)
    {
        // Trigger colliders are ignored, so only a solid body can score.
        if (other == null || other.isTrigger)
            return;

        // Only a live match counts.
        if (CTFMatch.State == null || CTFMatch.State.state != "running")
            return;

        // Only a player of this zone's own team scores here.
        if (CTFMatch.MyTeam != side)
            return;

        // A player only.
        if (other.GetComponentInParent<Movement>() == null)
            return;

        if (!Carry.Holding)
            return;

        if (Time.time - lastScoredAt < Cooldown)
            return;

        // This is a linear scan over every NetProp in the scene, run on each physics step that
        // gets this far.
        NetProp prop = Find(Carry.HeldId);

        if (prop == null)
            return;

        // A non-empty flagType pins the goal to one flag: carrying the wrong one into
        // this zone must not score.
        if (flagType != "" && prop.type != flagType)
            return;

        Score();
    }

    static NetProp Find(string id)
    {
        foreach (NetProp prop in Object.FindObjectsByType<NetProp>(FindObjectsSortMode.None))
        {
            if (prop != null && prop.id == id)
                return prop;
        }

        return null;
    }

    void Score()
    {
        // The time is stamped before the report, so the cooldown holds while the request is still
        // pending.
        lastScoredAt = Time.time;

        CTFMatch.SendCapture();
        Carry.DropNow();

        if (sound != "")
            Sfx.Play(gameObject, sound, 1f);

        if (OnCapture != null)
            OnCapture();
    }

    void OnDrawGizmos()
    {
        Collider2D col = GetComponent<Collider2D>();

        if (col == null)
            return;

        Color c = TeamZone.Colour(side);
        Gizmos.color = new Color(c.r, c.g, c.b, 0.2f);
        Gizmos.DrawCube(col.bounds.center, col.bounds.size);

        Gizmos.color = c;
        Gizmos.DrawWireCube(col.bounds.center, col.bounds.size);
    }
}
