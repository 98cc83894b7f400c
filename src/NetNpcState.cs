using System;

/// <summary>
/// An NPC as the sync reply carries it, and as the host reports it back (id, x, y, dir only).
/// Name and dialog lines (joined with '|') come only when full is 1.
/// </summary>
[Serializable]
public class NetNpcState
{
    public string id = "";
    public int full;
    public string name = "";
    public string dialog = "";
    public int sprite = 1;          // Charsets/npc/<sprite>
    public float x;
    public float y;
    public string dir = "down";
    public float homeX;
    public float homeY;
    public string homeDir = "down";
    public float leash;
}
