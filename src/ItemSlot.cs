using System;

/// <summary>
/// One row of the bag, or one binding of the item bar (then slot is the bar position and key the
/// key bound to it). Filled by JsonUtility from the bag and shop replies.
/// </summary>
[Serializable]
public class ItemSlot
{
    public int slot;
    public int id;
    public int qty;
    public string name;
    public string details;
    public string sprite;
    public int price;
    public int consumable;
    public int keyitem;
    public string action;
    public string key;
}
