using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

/// <summary>
/// What a player looks like on their own screen while someone carries
/// them.
///
/// The carried body is locked and placed at the carrier's position
/// every frame, drawn behind or in front of them by facing.
///
/// This object survives scene changes, so the carry goes on through
/// doors.
/// </summary>
public class CarriedBody : MonoBehaviour
{
    public static string CarrierUid = "";
    public static bool Carried => !string.IsNullOrEmpty(CarrierUid);

    static CarriedBody instance;
    static bool locked;

    const int LocalPlayerOrder = 4;

    /// <summary>
    /// Follow carries across doors as well.
    /// </summary>
    /// <remarks>
    /// `heldBy` is the carrier's uid; an empty one ends the carry and
    /// hands control back.
    /// </remarks>
    public static void Apply (string heldBy, string carrierMap,
        float carrierX, float carrierY)
    {
        // Kept so that Unlock runs only on the change from carried to free, not on every empty
        // update.
        var previousCarrier = CarrierUid;
        CarrierUid = string.IsNullOrEmpty(heldBy) ? "" : heldBy;

        if (Carried && instance == null)
        {
            var go = new GameObject("CarriedBody");
            // Survives scene loads, so LateUpdate keeps placing the body after a door.
            DontDestroyOnLoad(go);
            instance = go.AddComponent<CarriedBody>();
        }

        if (Carried)
        {
            // Applied again on every update while carried, so the flags are forced off again even
            // if set elsewhere.
            Lock();
            FollowThroughDoors(carrierMap, carrierX, carrierY);
        }
        else if (previousCarrier != "")
        {
            Unlock();
        }
    }

    static void FollowThroughDoors (string carrierMap, float x, float y)
    {
        // An empty or unchanged map loads nothing.
        if (string.IsNullOrEmpty(carrierMap)
            || carrierMap == Globals.g_map)
        {
            return;
        }

        // Set before loading, so the new scene places the player at the carrier's position.
        Globals.g_map = carrierMap;
        Globals.g_pos_x = x;
        Globals.g_pos_y = y;

        SceneManager.LoadScene("Scenes/World/" + carrierMap);
    }

    static void Lock ()
    {
        locked = true;
        Globals.canMove = false;
        Globals.canAttack = false;
        Globals.canUseItem = false;
    }

    static void Unlock ()
    {
        // Several empty updates in a row unlock only once.
        if (!locked)
        {
            return;
        }

        locked = false;
        Globals.canMove = true;
        Globals.canAttack = true;
        Globals.canUseItem = true;

        var player = GameObject.Find("/Player");
        // Clears the carry offset so the body stands on its own again.
        HoldOffset(player, Vector2.zero);

        if (player != null)
        {
            var sorting = player.GetComponent<SortingGroup>();
            if (sorting != null)
            {
                sorting.sortingOrder = LocalPlayerOrder;
            }
        }
    }

    static void HoldOffset (GameObject player, Vector2 by)
    {
        if (player == null)
        {
            return;
        }

        var crate = player.GetComponent<CrateBody>();
        if (crate != null)
        {
            crate.HoldOffset = by;
        }
    }

    /// <summary>
    /// Runs after every Update, so the body is placed after this frame's movement.
    /// </summary>
    void LateUpdate ()
    {
        if (!Carried)
        {
            return;
        }

        if (NetSync.instance == null)
        {
            return;
        }

        var player = GameObject.Find("/Player");
        if (player == null)
        {
            return;
        }

        var carrier = NetSync.instance.RemoteTransform(CarrierUid);
        if (carrier == null)
        {
            return;
        }

        var facing = NetSync.instance.RemoteFacing(CarrierUid);

        // The carried body faces the same way as the carrier.
        Movement.player_anim_direction = facing;
        HoldOffset(player,
            NetProp.Carried(Vector2.zero, facing));

        // Behind the carrier when facing up, in front of them otherwise.
        var sorting = player.GetComponent<SortingGroup>();
        if (sorting != null)
        {
            var carrierOrder = LocalPlayerOrder;
            var carrierSorting = carrier.GetComponent<SortingGroup>();
            if (carrierSorting != null)
            {
                carrierOrder = carrierSorting.sortingOrder;
            }

            // With the carrier at order 4, the body gets 3 when facing up and 5 otherwise.
            sorting.sortingOrder =
                facing == "up" ? carrierOrder - 1 : carrierOrder + 1;
        }

        var at = (Vector2)carrier.position;

        var rb = player.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // Zeroed so physics does not move the body off the carrier between frames.
            rb.linearVelocity = Vector2.zero;
            rb.position = at;
        }
        else
        {
            player.transform.position = at;
        }
    }
}
