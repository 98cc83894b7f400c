/*
 * Keeps the player's owned and worn gear, and sums the worn pieces' stats into the Globals.gear_*
 * fields. Equip and Unequip change the worn list locally first, recompute the totals through
 * Changed, and then queue a request. Refresh and Add only queue a request. Requests go through
 * MainMenu.Run, and a reply with ok 1 replaces both lists and recomputes the totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The gear the player owns and wears. Globals.gear_* are kept as the sum of what is worn. A
/// change is made here at once and sent to NetConfig.EquipmentUrl, whose reply then replaces ours.
/// </summary>
public static class Gear
{
    /// <summary>The slot names the server and GearPiece.slot use, in the menu's order.</summary>
    public static readonly string[] Slots = { "weapon", "shield", "head", "body", "hands", "feet", "ring", "neck" };
    /// <summary>
    /// Matched to Slots by index, so SlotLabels[k] names the slot Slots[k].
    /// </summary>
    public static readonly string[] SlotLabels = { "Arme", "Écu", "Tête", "Armure", "Gants", "Bottes", "Anneau", "Collier" };
    /// <summary>
    /// Bumped by every Changed, which runs after a local equip or unequip and after each accepted
    /// reply.
    /// </summary>
    public static int Version;

    private static List<GearPiece> owned = new List<GearPiece>();
    // One piece a slot at most.
    private static List<GearPiece> worn = new List<GearPiece>();

    [Serializable]
    private class Reply
    {
        public int ok;
        public List<GearPiece> owned;
        public List<GearPiece> worn;
    }

    public static void Refresh()
    {
        Send("list", "");
    }

    /// <summary>A piece just bought.</summary>
    public static void Add(int id)
    {
        Send("add", "&id=" + id);
    }

    public static void Equip(int id)
    {
        GearPiece p = Find(id);
        // A piece that is not owned, or whose slot is not in Slots, gives -1, and then nothing
        // changes and nothing is sent.
        int k = p == null ? -1 : Array.IndexOf(Slots, p.slot);
        if (k < 0) { return; }
        // Clearing the slot before adding keeps one piece per slot, and equipping the piece
        // already worn just puts it back.
        worn.RemoveAll(w => w.slot == p.slot);
        worn.Add(p);
        Changed();
        Send("equip", "&id=" + id);
    }

    public static void Unequip(string slot)
    {
        int k = Array.IndexOf(Slots, slot);
        if (k < 0) { return; }
        worn.RemoveAll(w => w.slot == slot);
        Changed();
        Send("unequip", "&slot=" + slot);
    }

    /// <summary>An owned piece, worn or not, or null.</summary>
    public static GearPiece Find(int id)
    {
        return owned.Find(p => p.id == id);
    }

    public static List<GearPiece> ForSlot(int k)
    {
        return owned.FindAll(p => p.slot == Slots[k]);
    }

    public static GearPiece InSlot(int k)
    {
        return k < 0 || k >= Slots.Length ? null : worn.Find(p => p.slot == Slots[k]);
    }

    public static string NameInSlot(int k)
    {
        GearPiece p = InSlot(k);
        return p == null ? "" : p.name;
    }

    private static void Changed()
    {
        // Six totals in Stat's index order: a worn piece with atk 3 and another with atk 2 give
        // gear_atk 5.
        int[] sum = new int[6];
        foreach (GearPiece p in worn)
        {
            for (int i = 0; i < sum.Length; i++) { sum[i] += p.Stat(i); }
        }
        Globals.gear_atk = sum[0];
        Globals.gear_def = sum[1];
        Globals.gear_mag = sum[2];
        Globals.gear_esp = sum[3];
        Globals.gear_luck = sum[4];
        Globals.gear_vit = sum[5];
        Version++;
    }

    private static void Send(string what, string args)
    {
        // args already starts with "&", so Equip(7) gives "?do=equip&uid=<uid>&id=7".
        string url = NetConfig.EquipmentUrl + "?do=" + what + "&uid=" + Globals.uid + args;
        MainMenu.Run(Call(url));
    }

    private static IEnumerator Call(string url)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            Reply r = null;
            if (www.result == UnityWebRequest.Result.Success)
            {
                try { r = JsonUtility.FromJson<Reply>(www.downloadHandler.text); }
                catch (Exception) { r = null; }
            }
            // A network error, unreadable JSON or ok other than 1 keeps the current lists, so a
            // local equip stays until the next good reply.
            if (r == null || r.ok != 1)
            {
                Debug.LogWarning("[Gear] equipment request failed: " + www.error + "\n" + url);
                yield break;
            }
            // A list missing from the reply becomes empty.
            owned = r.owned ?? new List<GearPiece>();
            worn = r.worn ?? new List<GearPiece>();
            Changed();
        }
    }
}
