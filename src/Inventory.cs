using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The bag and the item bar, as the bag endpoint last sent them. Every change is asked of the
/// server, and its reply (the whole bag and bar) replaces ours: until then the rows stay as they
/// were, so a caller may still read the row it just sold or dropped.
/// </summary>
public static class Inventory
{
    public static List<ItemSlot> Bag = new List<ItemSlot>();
    /// <summary>The item bar: slot is the position (1-15), id the item, key the key bound to it.</summary>
    public static List<ItemSlot> Bar = new List<ItemSlot>();
    /// <summary>Bumped on every change, so the menus know when to redraw.</summary>
    public static int Version;

    private static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

    [Serializable]
    private class Reply
    {
        public int ok;
        public List<ItemSlot> bag;
        public List<ItemSlot> bar;
    }

    public static ItemSlot BarSlot(int pos)
    {
        foreach (ItemSlot b in Bar) { if (b != null && b.slot == pos) { return b; } }
        return null;
    }

    public static void Refresh()
    {
        Send("list", "", null);
    }

    /// <summary>Ranger: the server sorts by item id and numbers the slots again from 1.</summary>
    public static void Reorder()
    {
        Send("reorder", "", null);
    }

    public static void UseBagSlot(int slot)
    {
        ItemSlot it = Find(slot);
        if (it == null) { return; }
        string action = it.action ?? "";
        if (action.StartsWith("tool_"))
        {
            // A tool is kept: the crate goes on, and off again.
            if (action == "tool_crate") { Crate.Active = !Crate.Active; }
            return;
        }
        // Only a consumable is used up; anything else has nothing to apply.
        if (it.consumable != 1) { return; }
        if (action.StartsWith("heal_"))
        {
            int hp;
            int.TryParse(action.Substring(5), out hp);
            Globals.currentHP = Mathf.Min(Globals.maxHP, Globals.currentHP + hp);
            if (NetSync.instance != null) { NetSync.instance.PersistNow(); }
        }
        Send("use", "&slot=" + slot, null);
    }

    /// <summary>Takes n from a stack, or the whole stack when n is 0.</summary>
    public static void Drop(int slot, int n)
    {
        ItemSlot it = Find(slot);
        if (it == null || it.keyitem == 1) { return; }
        Send("drop", "&slot=" + slot + "&n=" + n, null);
    }

    public static void SetBar(int pos, int itemId, string key)
    {
        Send("bar", "&pos=" + pos + "&id=" + itemId + "&key=" + UnityWebRequest.EscapeURL(key), null);
    }

    /// <summary>
    /// Adds to the bag. Only the server knows an item the bag does not hold yet, so what was given
    /// is said once its reply is in.
    /// </summary>
    public static void AddAndSay(int id, int n)
    {
        Send("give", "&id=" + id + "&n=" + n, bag =>
        {
            ItemSlot it = bag.Find(s => s.id == id);
            Chat.Add("+" + n + " " + (it != null ? it.name : "?"));
        });
    }

    /// <summary>A bound key pressed in the world uses the item bound to it, if the bag holds it.</summary>
    public static void UseKey(string key)
    {
        foreach (ItemSlot b in Bar)
        {
            if (b == null || b.key != key) { continue; }
            ItemSlot it = Bag.Find(s => s.id == b.id);
            if (it != null) { UseBagSlot(it.slot); }
            return;
        }
    }

    /// <summary>
    /// An icon by its sprite name: a sprite of its own, or a slice "sheet_N" of a sheet.
    /// </summary>
    public static Sprite Icon(string sprite)
    {
        if (string.IsNullOrEmpty(sprite)) { return null; }
        Sprite found;
        if (icons.TryGetValue(sprite, out found)) { return found; }
        found = Resources.Load<Sprite>(sprite);
        int cut = sprite.LastIndexOf('_');
        if (found == null && cut > 0)
        {
            string name = sprite.Substring(sprite.LastIndexOf('/') + 1);
            foreach (Sprite s in Resources.LoadAll<Sprite>(sprite.Substring(0, cut)))
            {
                if (s.name == name) { found = s; }
            }
        }
        // A missing icon is remembered too, so it is looked up once.
        icons[sprite] = found;
        return found;
    }

    private static ItemSlot Find(int slot)
    {
        return Bag.Find(s => s != null && s.slot == slot);
    }

    private static void Send(string what, string args, Action<List<ItemSlot>> then)
    {
        string url = NetConfig.BagUrl + "?do=" + what + "&uid=" + Globals.uid + args;
        MainMenu.Run(Call(url, then));
    }

    private static IEnumerator Call(string url, Action<List<ItemSlot>> then)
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
            if (r == null || r.ok != 1)
            {
                Debug.LogWarning("[Inventory] bag request failed: " + www.error + "\n" + url);
                yield break;
            }
            if (r.bag == null) { r.bag = new List<ItemSlot>(); }
            Bag = r.bag;
            Bar = r.bar ?? new List<ItemSlot>();
            Version++;
            if (then != null) { then(r.bag); }
        }
    }
}
