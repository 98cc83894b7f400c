using System.Collections.Generic;
using UnityEngine;

//A merchant. The script supplies the stock and the greeting; speaking to him opens the shop.
public class ShopKeeper : MonoBehaviour
{
	/// <summary>
	/// Innkeeper reuses this enum for its own facing.
	/// </summary>
	public enum Way { Up, Right, Down, Left }

	[Tooltip("Which way the shopkeeper is TURNED. Does not touch the sprite, which is whatever you dropped on the prefab - it only decides which way you have to be facing to talk. A merchant facing Down is spoken to from below, looking up.")]
	public Way facing = Way.Down;

	[Tooltip("obvorio_items.item_id for everything on sale, in the order you want it listed.")]
	public int[] items;
	/// <summary>
	/// Shown after the items whatever order the two arrays are filled in.
	/// </summary>
	[Tooltip("obvorio_equipments.equip_id. Always listed AFTER the items, so a sword never ends up between two potions.")]
	public int[] equipment;

	[TextArea]
	[Tooltip("Said before the shop opens. Use | to split it into pages, like a sign.")]
	public string greeting = "Nous avons tout ce que vous désirez !";

	static readonly List<ShopKeeper> all = new List<ShopKeeper>();

	//true while the player has touched the trigger box within the last moment
	float inZoneAt = -1f;
	/// <summary>
	/// 0.15 s of grace lets the use key count after OnTriggerStay2D last fired, since stay events
	/// do not arrive every frame.
	/// </summary>
	public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }

	void Awake()
	{
		// Added at runtime so every shopkeeper also gets HideWhenDead, even on prefabs without it.
		if (GetComponent<HideWhenDead>() == null) gameObject.AddComponent<HideWhenDead>();
	}

	void OnEnable() { all.Add(this); }
	void OnDisable() { all.Remove(this); }

	void OnTriggerStay2D(Collider2D other)
	{
		// Only the player's solid body counts; his own trigger boxes would otherwise refresh the
		// zone from afar.
		if (other == null || other.isTrigger) return;
		if (other.GetComponentInParent<Movement>() == null) return;
		inZoneAt = Time.time;
	}

	//the way you have to be facing, OPPOSITE to the way the shopkeeper is facing
	static string Opposite(Way dir)
	{
		switch (dir) {
			case Way.Up:   return "down";
			case Way.Down: return "up";
			case Way.Left: return "right";
			default:       return "left";
		}
	}

	/// <summary>
	/// Returns true only when a shop opens, so the caller can try other interactions otherwise; the
	/// first shopkeeper found wins.
	/// </summary>
	public static bool TryUse()
	{
		if (Dialog.Open || MenuShop.Open) return false;
		if (!Globals.alive) return false;
		string facing = Movement.player_anim_direction;

		foreach (ShopKeeper s in all) {
			if (s == null) continue;
			if (!s.PlayerInZone) continue;
			if (facing != Opposite(s.facing)) continue;
			s.Open();
			return true;
		}
		return false;
	}

	void Open()
	{
		// An empty greeting skips the dialog and goes straight to the shop.
		if (!string.IsNullOrEmpty(greeting))
			Dialog.Show(greeting.Split('|'));
		// Called even without a greeting; the shop waits for the dialog to close, if one was
		// shown.
		MenuShop.OpenAfterDialog(this);
	}
}
