using System;

/// <summary>
/// A loose prop as the sync reply carries it: where it rests, who holds it, whether (as a door) it
/// is open and how many seconds are left before it goes back home (-1 when it is not going).
/// </summary>
[Serializable]
public class NetPropState
{
    public string id = "";
    public string type = "";
    public string sprite = "";      // sheet under Resources
    public int carryable = 1;
    public float x;
    public float y;
    public string heldBy = "";
    public int open;
    public int homeIn = -1;
}
