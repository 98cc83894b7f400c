using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 'Objets'. <see cref="Inventory"/> holds the bag. This lists it and uses it.
///
/// The four actions sit in the top band: Utiliser, Ranger, Jeter, Attribuer.
/// Utiliser is the default and the cursor starts there.
///   Utiliser   uses the item picked from the list and closes the menu.
///   Ranger     sorts the bag, at once.
///   Jeter      asks about the item picked: Jeter une fois, Jeter tout,
///              Conserver. Key items cannot be thrown away.
///   Attribuer  asks for a bar position (1-15, typed) and then for a key.
///
/// LIST: the d-pad moves among the items only, six shown at a time. Each
/// row shows the name, the details, the count of a consumable and the bar
/// position the item is bound to, with its key.
/// </summary>
public class MenuItems
{
    /// <summary>
    /// The panel is centred on its parent; every child below is anchored to its top-left corner, so
    /// x runs right and y is given as a drop, negated when placed.
    /// </summary>
    private const float PanelW = 568f;
    private const float PanelH = 396f;
    private const float PanelY = -16f;

    // Top band: the four actions.
    private const float ActionY = 349f;
    private const float ActionH = 46f;

    // Bottom band: items only, six rows.
    private const float RowY = 1f;
    private const float RowH = 57f;
    /// <summary>
    /// One more than RowH, leaving a one-pixel gap between rows: row 5 starts at 1 + 5 * 58 = 291
    /// and ends at 348, just above the action band at 349.
    /// </summary>
    private const float RowPitch = 58f;
    private const int VisibleRows = 6;

    private const float BoxX = 1f;
    private const float BoxW = 566f;

    private const float HandX = 8f;
    private const float IconX = 46f;
    private const float IconSize = 48f;
    private const float TextX = 106f;
    private const float NameDrop = 9f;
    private const float DescDrop = 30f;

    private const int DescFontSize = 13;
    /// <summary>
    /// Right edge of the count column: 106 + 224 + 110 = 440, so the count box spans 330 to 440,
    /// starting where the name and details boxes stop.
    /// </summary>
    private const float QtyRight = TextX + 224f + 110f;
    private const float QtyW = 110f;
    /// <summary>
    /// Right edge of the bar column, 10 in from the panel edge: the box spans 448 to 558.
    /// </summary>
    private const float BarRight = PanelW - 10f;
    private const float BarW = 110f;

    // Gap between the glove and an action label.
    private const float ActionHandGap = 34f;

    // The actions, in band order.
    private const int Use = 0;
    /// <summary>
    /// These index ActionX, ActionNames and actionLabels, so their order must match those arrays.
    /// </summary>
    private const int Sort = 1;
    private const int Trash = 2;
    private const int Bind = 3;

    private static readonly float[] ActionX = { 48f, 200f, 360f, 470f };
    private static readonly string[] ActionNames = { "Utiliser", "Ranger", "Jeter", "Attribuer" };
    // Key items while Jeter is choosing from the list.
    private static readonly Color LockedColour = new Color(0.7647059f, 0.7647059f, 0.7647059f);

    private const float HandW = 32f;
    private const float HandH = 22f;
    private const float HandDrop = 2f;

    /// <summary>
    /// Written by Show only; callers read it to know whether the menu has the input.
    /// </summary>
    public bool Open;

    /// <summary>Where the key goes. Actions picks an action, List picks an
    /// item, Confirm is the Jeter question. SlotPrompt and KeyPrompt
    /// are the two text questions after Attribuer.</summary>
    private enum Where { Actions, List, Confirm, SlotPrompt, KeyPrompt }

    private Where where;
    private int action;       // highlighted action
    private int row;          // highlighted item
    private int top;          // first item drawn at the top

    // What the two prompts are about.
    private int chosenSlot = -1;
    /// <summary>
    /// Digits of the bar position, at most two characters, kept between the position question and
    /// the key question.
    /// </summary>
    private string typed = "";

    private RectTransform panel;
    private Image[] rowIcons = new Image[VisibleRows];
    private TextMeshProUGUI[] rowNames = new TextMeshProUGUI[VisibleRows];
    private TextMeshProUGUI[] rowDescs = new TextMeshProUGUI[VisibleRows];
    private TextMeshProUGUI[] rowQty = new TextMeshProUGUI[VisibleRows];
    private TextMeshProUGUI[] rowBar = new TextMeshProUGUI[VisibleRows];
    private TextMeshProUGUI[] actionLabels = new TextMeshProUGUI[4];
    private RectTransform hand;
    private MenuPrompt prompt;
    /// <summary>
    /// Last Inventory.Version drawn; -1 never matches, so the first Tick after Show redraws.
    /// </summary>
    private int seenVersion = -1;

    public void Build(MonoBehaviour owner)
    {
        GameObject go = new GameObject("Objets", typeof(RectTransform));
        go.transform.SetParent(owner.transform, false);
        panel = go.GetComponent<RectTransform>();
        panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
        panel.pivot = new Vector2(0.5f, 0.5f);
        panel.sizeDelta = new Vector2(PanelW, PanelH);
        panel.anchoredPosition = new Vector2(0f, PanelY);

        Image bg = go.AddComponent<Image>();
        bg.raycastTarget = false;
        Sprite s = Resources.Load<Sprite>("UI/menu_objets");
        if (s != null)
        {
            s.texture.filterMode = FilterMode.Point;
            bg.sprite = s;
        }
        else
        {
            Debug.LogWarning("[MenuItems] no sprite at Resources/UI/menu_objets");
            bg.color = new Color(0f, 0.2f, 0.6f, 0.9f);
        }

        BuildRows();
        BuildActions();

        hand = MenuHand.Build(panel, HandW, HandH);
        prompt = new MenuPrompt();
        prompt.Build(panel);
        // Built hidden; Show turns it on.
        go.SetActive(false);
    }

    private void BuildRows()
    {
        for (int i = 0; i < VisibleRows; i++)
        {
            float y = RowY + i * RowPitch;
            // Centred in the row: (57 - 48) / 2 = 4.5 below the row's top.
            rowIcons[i] = Icon(IconX, y + (RowH - IconSize) / 2);

            rowNames[i] = Text(TextX, y + NameDrop, 224f, 22f, TextAlignmentOptions.Left);

            rowDescs[i] = Text(TextX, y + DescDrop, 224f, 18f, TextAlignmentOptions.Left, fontSize: DescFontSize);
            // Count and bar text span the full row height.
            rowQty[i] = Text(QtyRight - QtyW, y, QtyW, RowH, TextAlignmentOptions.Right);
            rowBar[i] = Text(BarRight - BarW, y, BarW, RowH, TextAlignmentOptions.Right, fontSize: DescFontSize);
        }
    }

    private void BuildActions()
    {
        for (int i = 0; i < ActionNames.Length; i++)
        {
            actionLabels[i] = Text(ActionX[i], ActionY, 140f, ActionH, TextAlignmentOptions.Left);
            actionLabels[i].text = ActionNames[i];
        }
    }

    private Image Icon(float x, float y)
    {
        GameObject go = new GameObject("Icon", typeof(RectTransform));
        go.transform.SetParent(panel, false);
        RectTransform t = go.GetComponent<RectTransform>();
        t.anchorMin = t.anchorMax = new Vector2(0f, 1f);
        t.pivot = new Vector2(0f, 1f);
        t.sizeDelta = new Vector2(IconSize, IconSize);
        t.anchoredPosition = new Vector2(x, -y);
        Image img = go.AddComponent<Image>();
        img.raycastTarget = false;
        img.preserveAspect = true;
        img.enabled = false;
        return img;
    }

    private TextMeshProUGUI Text(float x, float y, float w, float h, TextAlignmentOptions align, int fontSize = 18)
    {
        GameObject go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(panel, false);
        RectTransform t = go.GetComponent<RectTransform>();
        t.anchorMin = t.anchorMax = new Vector2(0f, 1f);
        t.pivot = new Vector2(0f, 1f);
        t.sizeDelta = new Vector2(w, h);
        t.anchoredPosition = new Vector2(x, -y);
        TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
        UiText.Apply(tmp);
        tmp.fontSize = fontSize;
        tmp.color = Color.white;
        tmp.alignment = align;
        tmp.raycastTarget = false;
        tmp.richText = false;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        return tmp;
    }

    /// <summary>
    /// Opening always resets to the Utiliser action with the list scrolled to the top and no item
    /// picked.
    /// </summary>
    public void Show(bool on)
    {
        Open = on;
        panel.gameObject.SetActive(on);
        if (!on) { return; }

        where = Where.Actions;
        action = Use;
        row = 0;
        top = 0;
        chosenSlot = -1;
        seenVersion = -1;
        // The bag is refreshed before the first draw so the rows show current contents.
        Inventory.Refresh();
        Redraw();
    }

    // ----- selection ------------------------------------------------------

    public void Move(int by)
    {
        if (where == Where.Actions)
        {
            // Wraps both ways: from Utiliser, -1 gives (0 - 1 + 4) % 4 = 3, Attribuer.
            action = (action + by + ActionNames.Length) % ActionNames.Length;
        }
        else if (where == Where.List)
        {
            int count = Inventory.Bag.Count;
            if (count < 1) { return; }
            // Clamped, not wrapped: at the top of the list the cursor stops
            // there. Returning here is what kept the sound off the guard.
            int next = Mathf.Clamp(row + by, 0, count - 1);
            if (next == row) { return; }
            row = next;
            // Scroll so the cursor stays inside the six rows shown: moving to row 7 with top 0
            // gives top 7 - 6 + 1 = 2.
            if (row < top) { top = row; }
            else if (row >= top + VisibleRows) { top = row - VisibleRows + 1; }
            // Keeps top within the items there are; with fewer than six items top stays 0.
            top = Mathf.Clamp(top, 0, Mathf.Max(0, count - VisibleRows));
        }
        else if (where == Where.Confirm)
        {
            prompt.Move(by);
        }
        else
        {
            // The two typed prompts take no cursor moves, and no sound plays.
            return;
        }
        Sfx.Play(panel.gameObject, "cursor", 1f);
        Redraw();
    }

    /// <summary>Left and right: along the action band, or among the
    /// answers of the Jeter question. Ignored elsewhere.</summary>
    public void MoveSide(int by)
    {
        // Move already plays the sound and redraws; the Redraw after it repeats that.
        if (where == Where.Actions) { Move(by); }
        else if (where == Where.Confirm) { prompt.Move(by); }
        else { return; }
        Redraw();
    }

    public void Choose()
    {
        switch (where)
        {
            case Where.Actions: ChooseAction(); break;
            case Where.List: ChooseItem(); break;
            case Where.Confirm: ConfirmTrash(); break;
            case Where.SlotPrompt: ConfirmSlot(); break;
            // The key question is answered by pressing the key itself in Typing, so Choose does
            // nothing there.
            case Where.KeyPrompt: break;
        }
    }

    private void ChooseAction()
    {
        if (action == Sort)
        {
            // Ranger needs no list and works on an empty bag; the cursor stays on the action band.
            Inventory.Reorder();
            Sfx.Play(panel.gameObject, "select", 1f);
            return;
        }
        if (Inventory.Bag.Count < 1)
        {
            // An empty bag has nothing to use, throw away or bind.
            Sfx.Play(panel.gameObject, "error", 1f);
            return;
        }
        where = Where.List;
        // Each entry into the list starts from the first item.
        row = 0;
        top = 0;
        Sfx.Play(panel.gameObject, "select", 1f);
        Redraw();
    }

    private void ChooseItem()
    {
        ItemSlot slot = At(row);
        // Nothing happens when the row is past the end of the bag.
        if (slot == null) { return; }
        // Kept by bag slot number so the later steps can find the item with Find even if rows
        // shift.
        chosenSlot = slot.slot;

        if (action == Use)
        {
            Inventory.UseBagSlot(slot.slot);
            // A tool closes the whole menu as well.
            if (slot.action != null && slot.action.StartsWith("tool_"))
            {
                // Done runs first so this menu is back on its action band when the main menu
                // closes.
                Done();
                MainMenu.Close();
            }
            else
            {
                Done();
            }
        }
        else if (action == Trash)
        {
            if (slot.keyitem == 1)
            {
                // Key items may not be thrown away.
                Sfx.Play(panel.gameObject, "error", 1f);
                return;
            }
            where = Where.Confirm;
            prompt.Ask("Jeter cet objet ?", new[] { "Jeter une fois", "Jeter tout", "Conserver" });
            Sfx.Play(panel.gameObject, "select", 1f);
            Redraw();
        }
        else
        {
            typed = "";
            where = Where.SlotPrompt;
            prompt.Type("Attribuer a quelle position ?", "");
            Sfx.Play(panel.gameObject, "select", 1f);
            Redraw();
        }
    }

    private void ConfirmTrash()
    {
        ItemSlot slot = Find(chosenSlot);
        // 2 is "Conserver". If the item has left the bag meanwhile, the question just closes.
        if (prompt.Picked == 2 || slot == null)
        {
            Done();
            return;
        }
        // The item is found again by slot number, since the bag may have changed while the
        // question was open.
        int bagSlot = slot.slot;
        // "Jeter tout" empties the stack; "une fois" takes one.
        Inventory.Drop(bagSlot, prompt.Picked == 0 ? 1 : 0);
        Sfx.Play(panel.gameObject, "select", 1f);
        Done();
    }

    private void ConfirmSlot()
    {
        // Positions 1 to 15.
        int position;
        // Empty or out-of-range input, such as "0" or "16", clears the entry and asks again
        // instead of moving on.
        if (!int.TryParse(typed, out position) || position < 1 || position > 15)
        {
            typed = "";
            prompt.Type("Attribuer a quelle position ?", "");
            Sfx.Play(panel.gameObject, "error", 1f);
            Redraw();
            return;
        }
        where = Where.KeyPrompt;
        prompt.Type("Quelle touche pour activation ?", "...");
        Sfx.Play(panel.gameObject, "select", 1f);
        Redraw();
    }

    /// <summary>While a prompt is open: digits answer the position question,
    /// and any bindable key answers the key question.</summary>
    public void Typing()
    {
        if (where == Where.SlotPrompt)
        {
            // Top row and numpad both, up to two digits. Backspace deletes
            // the last one.
            for (int d = 1; d <= 9; d++)
            {
                // Digit1..Digit9 and Numpad1..Numpad9 are each taken as runs of consecutive Key
                // values, so d maps to Digit1 + d - 1.
                if (Keys.Pressed((Key)((int)Key.Digit1 + d - 1))
                    || Keys.Pressed((Key)((int)Key.Numpad1 + d - 1)))
                {
                    if (typed.Length < 2) { typed += d; }
                }
            }
            if (Keys.Pressed(Key.Digit0) || Keys.Pressed(Key.Numpad0))
            {
                // Zero is handled apart from the loop because it comes before Digit1 in the enum.
                if (typed.Length < 2) { typed += "0"; }
            }
            if (Keys.Pressed(Key.Backspace) && typed.Length > 0)
            {
                typed = typed.Substring(0, typed.Length - 1);
            }
            // Redrawn every frame so the box shows what has been typed, or "..." when empty.
            prompt.Type("Attribuer a quelle position ?", typed);
        }
        else if (where == Where.KeyPrompt)
        {
            string key = Keys.PressedBindable();
            // An empty string means no bindable key was pressed this frame; keep waiting.
            if (key == "") { return; }

            int spot;
            // typed was already checked in ConfirmSlot, so this parse gives 1 to 15.
            int.TryParse(typed, out spot);
            ItemSlot slot = Find(chosenSlot);
            // The binding uses the item id, not the bag slot, and is skipped if the item has left
            // the bag.
            if (slot != null) { Inventory.SetBar(spot, slot.id, key); }
            Sfx.Play(panel.gameObject, "select", 1f);
            Done();
        }
    }

    private void Done()
    {
        where = Where.Actions;
        chosenSlot = -1;
        typed = "";
        prompt.Hide();
        Redraw();
    }

    /// <returns>True if there was something for B to back out of.</returns>
    public bool Back()
    {
        // False lets the caller handle B itself, for instance to close the menu.
        if (where == Where.Actions) { return false; }
        Done();
        Sfx.Play(panel.gameObject, "cancel", 1f);
        return true;
    }

    // ----- display --------------------------------------------------------

    public void Tick()
    {
        // Typing is polled here because the prompts read key presses directly instead of going
        // through Choose.
        if (where == Where.SlotPrompt || where == Where.KeyPrompt) { Typing(); }
        if (Inventory.Version == seenVersion) { return; }
        seenVersion = Inventory.Version;
        int count = Inventory.Bag.Count;
        // After a drop or use shrinks the bag, the cursor is pulled back onto the last item, or 0
        // when empty, and the list scrolls back so no row below the last item is shown.
        if (row >= count) { row = Mathf.Max(0, count - 1); }
        top = Mathf.Clamp(top, 0, Mathf.Max(0, count - VisibleRows));
        Redraw();
    }

    private void Redraw()
    {
        for (int i = 0; i < VisibleRows; i++)
        {
            ItemSlot slot = At(top + i);
            if (slot == null)
            {
                rowIcons[i].enabled = false;
                // Rows past the end of the bag are blanked so nothing from an earlier draw stays
                // visible.
                rowNames[i].text = rowDescs[i].text = rowQty[i].text = rowBar[i].text = "";
                continue;
            }

            Sprite sprite = Inventory.Icon(slot.sprite);
            rowIcons[i].sprite = sprite;
            // Without a sprite the icon is hidden rather than drawn as a white square.
            rowIcons[i].enabled = sprite != null;

            // Key items cannot be chosen while Jeter picks from the list, so
            // they grey out.
            Color tint = where == Where.List && action == Trash && slot.keyitem == 1 ? LockedColour : Color.white;
            rowIcons[i].color = tint;
            rowNames[i].color = rowDescs[i].color = tint;

            rowNames[i].text = slot.name;
            rowDescs[i].text = slot.details;
            // Only consumables show a count, for example "x 3".
            rowQty[i].text = slot.consumable == 1 ? "x " + slot.qty : "";

            // The bar position the item is bound to, and its key if any.
            int pos = BarSlotOf(slot.id);
            string key = pos > 0 ? Keys.Label(BarKey(pos)) : "";
            // "Pos. 4   [E]" when a key is bound, "Pos. 4" without one, blank if the item is not
            // on the bar.
            rowBar[i].text = pos < 1 ? "" : key == "" ? "Pos. " + pos : "Pos. " + pos + "   [" + key + "]";
        }
        PlaceHand();
    }

    /// <summary>The glove by the selected action, or beside the selected
    /// item. Hidden while a prompt is open.</summary>
    private void PlaceHand()
    {
        if (where == Where.Actions)
        {
            hand.gameObject.SetActive(true);
            hand.anchoredPosition = new Vector2(
                ActionX[action] - ActionHandGap,
                -(ActionY + (ActionH - HandH) / 2 + HandDrop));
            return;
        }
        if (where != Where.List)
        {
            hand.gameObject.SetActive(false);
            return;
        }
        hand.gameObject.SetActive(true);
        // Row of the cursor within the six shown, clamped so the glove never leaves the panel.
        int showing = Mathf.Clamp(row - top, 0, VisibleRows - 1);
        float y = RowY + showing * RowPitch;
        hand.anchoredPosition = new Vector2(HandX, -(y + (RowH - HandH) / 2 + HandDrop));
    }

    private ItemSlot At(int index)
    {
        return index < 0 || index >= Inventory.Bag.Count ? null : Inventory.Bag[index];
    }

    private static ItemSlot Find(int bagSlot)
    {
        // Searches by slot number, not index; null when no bag entry has that slot.
        foreach (ItemSlot it in Inventory.Bag) { if (it != null && it.slot == bagSlot) { return it; } }
        return null;
    }

    /// <summary>Where an item sits on the bar, or 0 if it is not there.</summary>
    private static int BarSlotOf(int itemId)
    {
        // Returns the first bar entry holding this item id, so an item bound twice shows only one
        // position.
        foreach (ItemSlot it in Inventory.Bar) { if (it != null && it.id == itemId) { return it.slot; } }
        return 0;
    }

    /// <summary>The key a bar position is activated by, or "".</summary>
    private static string BarKey(int barSlot)
    {
        ItemSlot binding = Inventory.BarSlot(barSlot);
        return binding == null ? "" : binding.key;
    }
}
