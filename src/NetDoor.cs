using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A door shared by everyone on the map: a prop that does not move, whose open flag the server
/// keeps. The player in its zone opens or shuts it with Space; open, it lets people through.
/// Its sheet holds the shut frame first and the open one second.
/// </summary>
public class NetDoor : MonoBehaviour
{
    private static readonly List<NetDoor> all = new List<NetDoor>();

    private NetProp prop;
    private SpriteRenderer body;
    private Sprite[] frames;

    private void OnEnable() { all.Add(this); }
    private void OnDisable() { all.Remove(this); }

    private void Awake()
    {
        prop = GetComponent<NetProp>();
        body = GetComponentInChildren<SpriteRenderer>();
    }

    public void Load(string sheet)
    {
        frames = Resources.LoadAll<Sprite>(sheet);
    }

    private void Update()
    {
        if (prop == null) return;
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            if (c != null && !c.isTrigger) c.enabled = !prop.open;
        int frame = prop.open ? 1 : 0;
        if (body != null && frames != null && frame < frames.Length) body.sprite = frames[frame];
    }

    public static bool TryUse()
    {
        if (NetSync.instance == null) return false;
        foreach (NetDoor door in all)
        {
            if (door == null || door.prop == null || !door.prop.PlayerInZone) continue;
            NetSync.instance.ToggleDoor(door.prop.id);
            // Shown at once; the server's word follows with the next reply.
            door.prop.open = !door.prop.open;
            return true;
        }
        return false;
    }
}
