using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The equipment panel drawn over the title menu: it reads Gear and Globals.gear_*
// and lets the player pick a slot, then a piece to wear there.
public class MenuEquipment
{
	const float PanelW = 600f, PanelH = 397f;
	const float PanelY = -16f;
	const float StatBoxY = 1f, StatBoxH = 157f;
	const float GearBoxY = 160f, GearBoxH = 236f;

	const float LeftX = 1f, LeftW = 276f;
	const float ListX = 279f, ListW = 320f;
	const float ListTop = 1f, ListH = 395f;

	const float StatLeft = 12f;
	const float StatSlotX = 138f;
	const int StatFontSize = 16;
	const float StatSlotW = 49f;
	const float StatSlotH = 23f;
	const float StatSlot2X = 220f;
	const float StatSlot2W = 52f;
	const float StatTop = 6f;        // the first stat row stands 6 px under the box top
	const float StatPitch = 24.8f;

	const float ArrowX = 193f;

	const float SlotHandXAbs = 8f;
	const float SlotLabelX = 44f;
	const float SlotColonX = 116f;
	const float SlotNameX = 136f;
	const float SlotNameW = 132f;
	const float SlotRowPitch = 26f;
	const float SlotHandDrop = 5f;

	const float RowPitch = 25f;

	const int VisibleRows = 15;
	const float ListPad = 10f;

	const float ListHandXAbs = 286f;
	const float IconSize = 24f;
	const float IconX = 320f;
	const float RowNameX = 354f;
	const float ListHandDrop = 2f;

	const float HandW = 32f, HandH = 22f;

	const string RemoveLabel = "Vide / Retirer";

	public bool Open;
	RectTransform panel;
	TextMeshProUGUI[] slotNames = new TextMeshProUGUI[8];
	TextMeshProUGUI[] statValues = new TextMeshProUGUI[6];
	TextMeshProUGUI[] statNew = new TextMeshProUGUI[6];
	Image[] statArrow = new Image[6];
	TextMeshProUGUI[] rowNames = new TextMeshProUGUI[VisibleRows];
	Image[] rowIcons = new Image[VisibleRows];
	RectTransform hand;
	Sprite arrowBetter, arrowWorse;  // menu_equiparr slices 1 and 0

	int slot;    // which slot the cursor is on
	/// <summary>
	/// row 0 keeps its "empty" meaning only when the list is open; it is not an index into choices.
	/// </summary>
	int row = -1;   // -1: choosing a slot; 0: the list's "empty" row; 1..: choices[row-1]
	List<GearPiece> choices = new List<GearPiece>();
	int top;     // first visible row of the list
	int seenVersion = -1;
	int[] seenGear = new int[6];     // Globals.gear_* as drawn

	public void Build(MonoBehaviour owner)
	{
		var go = new GameObject("Equipements", typeof(RectTransform));
		go.transform.SetParent(owner.transform, false);
		panel = go.GetComponent<RectTransform>();
		panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
		panel.pivot = new Vector2(0.5f, 0.5f);
		panel.sizeDelta = new Vector2(PanelW, PanelH);
		panel.anchoredPosition = new Vector2(0f, PanelY);

		var img = go.AddComponent<Image>();
		img.raycastTarget = false;
		var pic = Resources.Load<Sprite>("UI/menu_equipements");
		if (pic != null)
		{
			// Point filtering keeps the pixel art sharp when it is scaled.
			pic.texture.filterMode = FilterMode.Point;
			img.sprite = pic;
		}
		else
		{
			Debug.LogWarning("[MenuEquipment] no sprite at Resources/UI/menu_equipements");
			img.color = new Color(0f, 0.20f, 0.60f, 0.9f);
		}

		LoadArrows();
		BuildSlots();
		BuildStats();
		BuildList();
		hand = BuildHand();
		// The panel is built hidden; Show turns it on.
		panel.gameObject.SetActive(false);
	}

	void LoadArrows()
	{
		foreach (var s in Resources.LoadAll<Sprite>("UI/menu_equiparr"))
		{
			int n = MusicIcon.IndexOf(s);
			// Slice 0 is the worse arrow and slice 1 the better one; any other slice numbers are
			// ignored.
			if (n == 0) { arrowWorse = s; }
			else if (n == 1) { arrowBetter = s; }
		}
		if (arrowBetter == null || arrowWorse == null)
		{
			Debug.LogWarning("[MenuEquipment] UI/menu_equiparr needs slices numbered 0 (worse) and 1 (better) - the comparison arrows will not draw.");
		}
	}

	void BuildSlots()
	{
		for (int i = 0; i < Gear.SlotLabels.Length; i++)
		{
			float y = SlotRowY(i);
			Text(SlotLabelX, y, 68f, SlotRowPitch, TextAlignmentOptions.Left).text = Gear.SlotLabels[i];
			Text(SlotColonX, y, 12f, SlotRowPitch, TextAlignmentOptions.Left).text = ":";
			slotNames[i] = Text(SlotNameX, y, SlotNameW, SlotRowPitch, TextAlignmentOptions.Left);
		}
	}

	// The slot rows are centred vertically in the gear box.
	float SlotRowY(int index)
	{
		// Centres the block of rows in the gear box: with 8 labels, (236 - 8 * 26) / 2 = 14, so
		// row 0 sits at y 174.
		return GearBoxY + (GearBoxH - Gear.SlotLabels.Length * SlotRowPitch) / 2f + index * SlotRowPitch;
	}

	void BuildStats()
	{
		for (int i = 0; i < StatNames.Length; i++)
		{
			float y = StatTop + i * StatPitch;
			Text(StatLeft, y, 120f, StatSlotH, TextAlignmentOptions.Left).text = StatNames[i];
			statValues[i] = Text(StatSlotX, y, StatSlotW, StatSlotH, TextAlignmentOptions.Center, StatFontSize);
			statValues[i].fontStyle = FontStyles.Bold;

			var arrow = new GameObject("Arrow" + i, typeof(RectTransform));
			arrow.transform.SetParent(panel, false);
			var ar = arrow.GetComponent<RectTransform>();
			ar.anchorMin = ar.anchorMax = new Vector2(0f, 1f);
			ar.pivot = new Vector2(0f, 1f);
			statArrow[i] = arrow.AddComponent<Image>();
			statArrow[i].raycastTarget = false;
			statArrow[i].enabled = false;

			statNew[i] = Text(StatSlot2X, y, StatSlot2W, StatSlotH, TextAlignmentOptions.Center, StatFontSize);
			statNew[i].fontStyle = FontStyles.Bold;
		}
	}

	void BuildList()
	{
		for (int r = 0; r < VisibleRows; r++)
		{
			// The list rows start at y 11 and are 25 px apart; PlaceHand uses the same formula, so
			// the two must be changed together.
			float y = 11f + r * RowPitch;

			var io = new GameObject("Icon" + r, typeof(RectTransform));
			io.transform.SetParent(panel, false);
			var rt = io.GetComponent<RectTransform>();
			rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
			rt.pivot = new Vector2(0f, 1f);
			rt.sizeDelta = new Vector2(IconSize, IconSize);
			rt.anchoredPosition = new Vector2(IconX, -(y + 0.5f));
			rowIcons[r] = io.AddComponent<Image>();
			rowIcons[r].raycastTarget = false;
			rowIcons[r].preserveAspect = true;
			rowIcons[r].enabled = false;

			rowNames[r] = Text(RowNameX, y, 235f, RowPitch, TextAlignmentOptions.Left);
		}
	}

	RectTransform BuildHand()
	{
		var go = new GameObject("Hand", typeof(RectTransform));
		go.transform.SetParent(panel, false);
		var rt = go.GetComponent<RectTransform>();
		rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
		rt.pivot = new Vector2(0f, 1f);
		rt.sizeDelta = new Vector2(HandW, HandH);
		var img = go.AddComponent<Image>();
		img.raycastTarget = false;
		foreach (var s in Resources.LoadAll<Sprite>("UI/menu_mains"))
		{
			if (MusicIcon.IndexOf(s) == 1) { img.sprite = s; break; }
		}
		return rt;
	}

	TextMeshProUGUI Text(float x, float y, float w, float h, TextAlignmentOptions align, int size = 18)
	{
		var go = new GameObject("Text", typeof(RectTransform));
		go.transform.SetParent(panel, false);
		var rt = go.GetComponent<RectTransform>();
		rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
		rt.pivot = new Vector2(0f, 1f);
		rt.sizeDelta = new Vector2(w, h);
		rt.anchoredPosition = new Vector2(x, -y);
		var t = go.AddComponent<TextMeshProUGUI>();
		UiText.Apply(t);
		t.fontSize = size;
		t.color = Color.white;
		t.alignment = align;
		t.raycastTarget = false;
		// Rich text is off, so piece names are drawn exactly as written, tags included.
		t.richText = false;
		t.textWrappingMode = TextWrappingModes.NoWrap;
		return t;
	}

	// --- sequencing ---------------------------------------------------------

	public void Show(bool on)
	{
		Open = on;
		panel.gameObject.SetActive(on);
		if (!on) { return; }
		slot = 0; row = -1; top = 0;
		// Resetting this forces the next Tick to repaint even when nothing has changed since the
		// panel was last open.
		seenVersion = -1;
		Gear.Refresh();
		Redraw();
	}

	// Moves the cursor by the given step, wrapping at either end of the slots or the list.
	public void Move(int by)
	{
		if (row < 0)
		{
			// Adding the slot count before the modulo keeps a negative step positive: with 8
			// slots, slot 0 moved by -1 gives (0 - 1 + 8) % 8 = 7.
			slot = (slot + by + Gear.SlotLabels.Length) % Gear.SlotLabels.Length;
		}
		else
		{
			// One more row than there are choices, because row 0 is the "empty" row that clears
			// the slot.
			int rows = choices.Count + 1;
			row = (row + by + rows) % rows;
			// Brings the first row back into view when the cursor wraps from the last row, so it
			// is never left off screen.
			Scroll();
		}
		Sfx.Play(panel.gameObject, "cursor");
		Redraw();
	}

	// Keeps the selected row near the middle of the visible rows.
	void Scroll()
	{
		int half = (VisibleRows - 1) / 2;
		// Puts the selected row in the middle of the list while the list runs on past it: with 15
		// visible rows, half is 7; with 30 rows, row 20 gives top 13, and the top is held between
		// 0 and 30 - 15 = 15.
		top = Mathf.Clamp(row - half, 0, Mathf.Max(0, ListRows - VisibleRows));
	}

	int ListRows { get { return choices.Count + 1; } }

	// Select: choose a slot to fill, then choose what to wear there.
	// The "empty" row clears the slot.
	public void Choose()
	{
		if (row < 0)
		{
			choices = Gear.ForSlot(slot);
			row = 0; top = 0;
			Sfx.Play(panel.gameObject, "select");
			Redraw();
			return;
		}
		if (row == 0)
		{
			Gear.Unequip(Gear.Slots[slot]);
		}
		else
		{
			GearPiece piece = choices[row - 1];
			// Pieces above the player's level stay on the list greyed out, but choosing one only
			// plays the error sound and leaves the cursor on the list.
			if (Globals.level < piece.req_level)
			{
				Sfx.Play(panel.gameObject, "error");
				return;
			}
			Gear.Equip(piece.id);
		}
		row = -1;   // back to slot choosing
		Sfx.Play(panel.gameObject, "cancel");
		Redraw();
	}

	// Back while choosing a piece returns to slot choosing; back while choosing
	// a slot is left to the caller.
	public bool Back()
	{
		if (row < 0) { return false; }
		row = -1;
		Sfx.Play(panel.gameObject, "cancel");
		Redraw();
		return true;
	}

	// Repaints when the gear stats or the gear version change.
	public void Tick()
	{
		bool changed = false;
		for (int i = 0; i < seenGear.Length; i++)
		{
			// Each Globals.gear_* value is kept as it was last drawn, so a change made by other
			// code brings a repaint even when Gear.Version stays the same.
			if (seenGear[i] != GearStat(i)) { seenGear[i] = GearStat(i); changed = true; }
		}
		if (Gear.Version == seenVersion && !changed) { return; }
		seenVersion = Gear.Version;
		// The list for the slot is fetched again while one is being chosen, so new or removed
		// pieces show; row is pulled back onto the last row when the list got shorter.
		if (row >= 0) { choices = Gear.ForSlot(slot); row = Mathf.Min(row, choices.Count); Scroll(); }
		Redraw();
	}

	// --- drawing ------------------------------------------------------------

	void Redraw()
	{
		for (int i = 0; i < slotNames.Length; i++)
		{
			slotNames[i].text = Fit(Gear.NameInSlot(i), SlotNameW, slotNames[i]);
		}
		DrawStats();
		DrawList();
		PlaceHand();
	}

	// Shows each stat as it would be with the selected row worn in place of the
	// slot's current piece, with an arrow when it differs.
	void DrawStats()
	{
		GearPiece pick = Previewed();
		for (int i = 0; i < StatNames.Length; i++)
		{
			int current = GearStat(i);
			statValues[i].text = current.ToString();
			// Only true while a slot is being chosen, since Previewed is null whenever row is 0 or
			// less.
			if (pick == null && row < 0)
			{
				statNew[i].text = "";
				statArrow[i].enabled = false;
				continue;
			}
			GearPiece now = Gear.InSlot(slot);
			// Takes the current piece's bonus off the total and adds the previewed one. On the
			// "empty" row pick is null, so this shows the totals with the slot cleared.
			int worn = current - (now == null ? 0 : now.Stat(i)) + (pick == null ? 0 : pick.Stat(i));
			if (worn == current)
			{
				statNew[i].text = worn.ToString();
				statArrow[i].enabled = false;
			}
			else
			{
				statNew[i].text = worn.ToString();
				ShowArrow(i, worn > current ? arrowBetter : arrowWorse, StatTop + i * StatPitch);
			}
		}
	}

	void ShowArrow(int index, Sprite sprite, float rowY)
	{
		var img = statArrow[index];
		img.sprite = sprite;
		// A missing arrow slice hides the arrow, while the new value is still shown.
		img.enabled = sprite != null;
		if (sprite == null) { return; }
		float w = sprite.rect.width, h = sprite.rect.height;
		img.rectTransform.sizeDelta = new Vector2(w, h);
		// Centres the arrow on the stat row from the sprite's own pixel height; y is negated
		// because the anchors sit at the panel's top-left corner.
		img.rectTransform.anchoredPosition = new Vector2(ArrowX, -(rowY + (StatSlotH - h) / 2f));
	}

	static int GearStat(int index)
	{
		switch (index)
		{
			case 0: return Globals.gear_atk;
			case 1: return Globals.gear_def;
			case 2: return Globals.gear_mag;
			case 3: return Globals.gear_esp;
			case 4: return Globals.gear_luck;
			// Any index past 4 reads vitality, so this must stay in the same order as StatNames
			// and seenGear.
			default: return Globals.gear_vit;
		}
	}

	// The piece the cursor is on when choosing one, or null for the "empty" row.
	GearPiece Previewed()
	{
		if (row <= 0) { return null; }
		// Guards against a row past the end when Tick has just fetched a shorter list for the
		// slot.
		return row - 1 < choices.Count ? choices[row - 1] : null;
	}

	void DrawList()
	{
		for (int r = 0; r < VisibleRows; r++)
		{
			int item = top + r;
			if (row < 0 || item >= ListRows)
			{
				rowNames[r].text = "";
				rowIcons[r].enabled = false;
				continue;
			}
			if (item == 0)
			{
				rowNames[r].text = RemoveLabel;
				rowNames[r].color = Color.white;
				rowIcons[r].enabled = false;
				continue;
			}
			if (item - 1 >= choices.Count)
			{
				rowNames[r].text = "";
				rowIcons[r].enabled = false;
				continue;
			}
			GearPiece piece = choices[item - 1];
			bool locked = Globals.level < piece.req_level;
			rowNames[r].text = locked
				? piece.name + "  (Nv." + piece.req_level + ")"
				: piece.name;
			rowNames[r].color = locked ? LockedColour : Color.white;
			Sprite icon = Inventory.Icon(piece.sprite);
			rowIcons[r].sprite = icon;
			rowIcons[r].enabled = icon != null;
			rowIcons[r].color = locked ? LockedColour : Color.white;
		}
	}

	// The pointing hand: beside the chosen slot while choosing a slot, else beside the selected list row.
	void PlaceHand()
	{
		if (row < 0)
		{
			float slotY = SlotRowY(slot);
			hand.anchoredPosition = new Vector2(SlotHandXAbs,
				-(slotY + SlotRowPitch / 2f - HandH / 2f + SlotHandDrop));
			return;
		}
		// The row is held within the visible rows, so the hand stays on the panel even when top
		// and row disagree.
		int r = Mathf.Clamp(row - this.top, 0, VisibleRows - 1);
		float y = 11f + r * RowPitch;
		hand.anchoredPosition = new Vector2(ListHandXAbs, -(y + RowPitch / 2f - HandH / 2f + ListHandDrop));
	}

	// A text that does not fit the width is shortened with '...' until it does.
	static string Fit(string text, float width, TextMeshProUGUI label)
	{
		if (string.IsNullOrEmpty(text)) { return ""; }
		// Measures with a very large box so the preferred width is not held down by the label's
		// own size.
		if (label.GetPreferredValues(text, 32767f, 32767f).x <= width) { return text; }
		// Drops one character at a time from the end until the text and "..." fit, calling
		// GetPreferredValues each time, so the cost grows with the text's length.
		for (int i = text.Length - 1; i > 0; i--)
		{
			string s = text.Substring(0, i) + "...";
			if (label.GetPreferredValues(s, 32767f, 32767f).x <= width) { return s; }
		}
		return "...";
	}

	static readonly Color LockedColour = new Color(0.7647059f, 0.7647059f, 0.7647059f);
	static readonly string[] StatNames = { "Attaque", "Défense", "Intellect", "Esprit", "Méditation", "Vitalité" };
}
