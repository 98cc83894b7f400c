using System;
using System.Collections.Generic;

/// <summary>
/// The shop.php reply: ok is 1 when the stock came back, items and equips are the rows asked for,
/// in that order.
/// </summary>
[Serializable]
public class ShopStock
{
    public int ok;
    public List<ItemSlot> items;
    public List<GearPiece> equips;
}
