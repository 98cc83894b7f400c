using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     A team's room in the lobby: a trigger box that tells which side the local
///     player stands for. Also holds the sides and the colour each one is drawn in.
/// </summary>
public class TeamZone : MonoBehaviour
{
    // None is 0, as the server's myTeam 0 means "no team".
    public enum Side { None, Red, Blue }

    [Tooltip("Which team this room belongs to.")]
    public Side side = Side.Red;

    // When the player was last seen inside this room's box.
    float inZoneAt = -1f;

    // How long after the last trigger contact the player still counts as inside.
    const float RecentlyBoxedFor = 0.15f;

    public bool PlayerInZone => Time.time - inZoneAt < RecentlyBoxedFor;

    // The side of the room the local player stands in; None outside every room.
    public static Side Mine
    {
        get
        {
            foreach (TeamZone zone in all)
            {
                if (zone != null && zone.PlayerInZone)
                    return zone.side;
            }

            return Side.None;
        }
    }

    public static Color Colour(Side side)
    {
        if (side == Side.Red)
            return new Color(0.88f, 0.25f, 0.25f);

        if (side == Side.Blue)
            return new Color(0.3f, 0.55f, 0.95f);

        return Color.white;
    }

    void OnEnable() { all.Add(this); }
    void OnDisable() { all.Remove(this); }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other == null || other.isTrigger)
            return;

        // A player only.
        if (other.GetComponentInParent<Movement>() == null)
            return;

        inZoneAt = Time.time;
    }

    static readonly List<TeamZone> all = new List<TeamZone>();
}
