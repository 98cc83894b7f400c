using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     A team's door in its own room: "Team ready?" A player standing in the door's
///     trigger box who presses the use key answers READY for that team.
/// </summary>
public class CTFDoor : MonoBehaviour
{
    [Tooltip("Which side this door speaks for. It must match the TeamZone in the same room.")]
    public TeamZone.Side side = TeamZone.Side.Red;

    // When the player was last seen inside this door's box.
    float inZoneAt = -1f;

    // How long after the last trigger contact the player still counts as inside.
    const float RecentlyBoxedFor = 0.15f;

    /// <summary>
    /// OnTriggerStay2D only refreshes inZoneAt on physics steps. The 0.15 s window bridges the gap
    /// to the frame the key is pressed. The starting value of -1 keeps this false from the very
    /// first frame.
    /// </summary>
    public bool PlayerInZone => Time.time - inZoneAt < RecentlyBoxedFor;

    void OnEnable() { all.Add(this); }
    void OnDisable() { all.Remove(this); }

    void OnTriggerStay2D(Collider2D other)
    {
        // Trigger colliders are ignored, so only a solid body counts as standing in the door.
        if (other == null || other.isTrigger)
            return;

        // A player only.
        if (other.GetComponentInParent<Movement>() == null)
            return;

        inZoneAt = Time.time;
    }

    // Shared by every CTFDoor alive in the scene: the first door the player stands
    // in takes the key press.
    public static bool TryUse()
    {
        // One key press never answers both an open prompt and a door.
        if (MatchPrompt.Open)
            return false;

        // The list is in enable order, so where door boxes overlap, the earliest enabled door
        // takes the press.
        foreach (CTFDoor door in all)
        {
            if (door == null || !door.PlayerInZone)
                continue;

            door.Press();
            return true;
        }

        return false;
    }

    void Press()
    {
        // A second READY while a match is already on is refused.
        if (CTFMatch.State != null && CTFMatch.State.state != "waiting")
        {
            Dialog.Show(new string[] { "Une partie est deja en cours, attends qu'elle se termine." });
            Sfx.Play(gameObject, "error", 1f);
            return;
        }

        // A player must answer standing in THEIR OWN team's room.
        if (TeamZone.Mine != side)
        {
            Dialog.Show(new string[] { "Va te placer dans ta salle d'equipe avant de repondre." });
            Sfx.Play(gameObject, "error", 1f);
            return;
        }

        MatchPrompt.Ask("Ton equipe est prete ?", Yes);
    }

    void Yes()
    {
        CTFMatch.SendReady(side, Answer);
    }

    void Answer(string note)
    {
        // The door may be gone by the time the server answers.
        if (this == null)
            return;

        if (note == "ready")
        {
            Sfx.Play(gameObject, "select", 1f);
            return;
        }

        Sfx.Play(gameObject, "error", 1f);

        // "error", "off" and unknown notes only play the error sound, with no dialog.
        if (note == "busy")
            Dialog.Show(new string[] { "Une partie est deja en cours, attends qu'elle se termine." });
        else if (note == "noarena")
            Dialog.Show(new string[] { "Aucune arene n'est configuree pour le moment." });
        else if (note == "notinroom")
            Dialog.Show(new string[] { "Va te placer dans ta salle d'equipe avant de repondre." });
    }

    void OnDrawGizmos()
    {
        Collider2D col = GetComponent<Collider2D>();

        if (col == null)
            return;

        Gizmos.color = TeamZone.Colour(side);
        Gizmos.DrawWireCube(col.bounds.center, col.bounds.size);
    }

    /// <summary>
    /// This is static, so it outlives scene loads. OnDisable keeps it free of doors that are gone.
    /// </summary>
    static readonly List<CTFDoor> all = new List<CTFDoor>();
}
