using System.Collections.Generic;
using UnityEngine;

//An innkeeper: speaking to him from the right side rents a bed for the night.
public class Innkeeper : MonoBehaviour
{
	[Header("Destination")]
	[Tooltip("Path under Scenes/World/, e.g. Vesparae/Western Noxiromel/Namia/INN")]
	public string teleportToScene;
	public float coordX;
	public float coordY;

	[Tooltip("Which way the innkeeper is TURNED. Does not touch the sprite, which is whatever you dropped on the prefab - it only decides which way you have to be facing to talk. Somebody facing Down is spoken to from below, looking up.")]
	public ShopKeeper.Way facing = ShopKeeper.Way.Down;

	[Tooltip("What a night costs, in Kimas.")]
	public int price = 20;

	//direction the player faces on arrival
	public string coordDir = "down";

	static readonly List<Innkeeper> all = new List<Innkeeper>();

	//true while the player has touched the trigger box within the last moment
	public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }
	float inZoneAt = -1f;

	void Awake()
	{
		// Added at runtime so every innkeeper also gets HideWhenDead, even on prefabs without it.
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

	//the way you have to be facing, OPPOSITE to the way the innkeeper is facing
	static string Opposite(ShopKeeper.Way dir)
	{
		switch (dir) {
			case ShopKeeper.Way.Up:   return "down";
			case ShopKeeper.Way.Down: return "up";
			case ShopKeeper.Way.Left: return "right";
			default:                  return "left";
		}
	}

	/// <summary>
	/// Nothing opens while a dialog, the shop or the inn menu is up, or while the player is down;
	/// the first innkeeper in range that he faces is greeted and the rest are ignored.
	/// </summary>
	public static bool TryUse()
	{
		if (Dialog.Open) return false;
		if (MenuShop.Open || MenuInn.Busy) return false;
		if (!Globals.alive) return false;
		string facing = Movement.player_anim_direction;

		foreach (Innkeeper i in all) {
			if (i == null) continue;
			if (!i.PlayerInZone) continue;
			// The string must match Movement.player_anim_direction exactly, in lower case.
			if (facing != Opposite(i.facing)) continue;
			MenuInn.Greet(i);
			return true;
		}
		return false;
	}
}
