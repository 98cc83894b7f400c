using System;

/// <summary>
/// A piece of gear as the shop and the equipment endpoint send it. slot is one of Gear.Slots.
/// </summary>
[Serializable]
public class GearPiece
{
    public int id;
    public string name;
    public string sprite;
    public string slot;
    public int price;
    public int req_level;
    public int atk;
    public int def;
    public int mag;
    public int esp;
    public int luck;
    public int vit;

    /// <summary>The stats in the order the menus list them: atk, def, mag, esp, luck, vit.</summary>
    public int Stat(int k)
    {
        switch (k)
        {
            case 0: return atk;
            case 1: return def;
            case 2: return mag;
            case 3: return esp;
            case 4: return luck;
            default: return vit;
        }
    }
}
