using System;

/// <summary>
/// One other player on the map as the sync reply carries him.
/// </summary>
[Serializable]
public class NetPlayer
{
    public string uid = "";
    public string nickname = "";
    public string race = "";
    public int skin_head;
    public int skin_hairstyle;
    public int skin_body;
    public int skin_weapon;
    public float x;
    public float y;
    public string dir = "down";
    public int walk;        // 1 while he moves
    public int alive = 1;
    public int boxed;       // 1 while he is drawn as a crate
    public string heldBy = "";
    public int pvp;
    public int def;         // his defence, for a PvP hit's damage
    public string chat = "";
    public int chatSeq;     // moves with each line he says
    public int attack = -1; // swing frame, -1 when not swinging
    public string talk = "";    // the NPC he is talking to
    public int hurtSeq;     // moves with each hit he takes
    public float hurtFor;   // how long that hit's blinking lasts
}
