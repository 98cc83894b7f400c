using System.Collections.Generic;
using UnityEngine;

//A board the player can stop and read: walk up to it, face it and press the use key.
//Its pages are shown through Dialog.ShowSign.

public class Sign : MonoBehaviour
{
	[TextArea]
	public string[] lines = { "" };

	static readonly List<Sign> all = new List<Sign>();

	//true while the player has touched the trigger box within the last moment
	public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }
	float inZoneAt = -1f;

	void OnEnable()  { all.Add(this); }
	void OnDisable() { all.Remove(this); }

	void OnTriggerStay2D(Collider2D other)
	{
		if (other == null || other.isTrigger) return;
		if (other.GetComponentInParent<Movement>() == null) return;
		inZoneAt = Time.time;
	}

	/// <summary>
	/// The sign's pivot stands in for its centre when working out which way the player must look.
	/// </summary>
	Vector2 Middle()
	{
		return transform.position;
	}

	//four directions
	static string Toward(Vector2 v)
	{
		// On an exact diagonal the vertical direction wins.
		if (Mathf.Abs(v.x) > Mathf.Abs(v.y)) return v.x > 0 ? "right" : "left";
		return v.y > 0 ? "up" : "down";
	}

	//where his body is - the centre of the union of his solid colliders
	static Vector2 Feet(GameObject player)
	{
		Bounds b = default(Bounds);
		bool any = false;
		foreach (Collider2D c in player.GetComponents<Collider2D>()) {
			if (c == null || c.isTrigger) continue;
			if (!any) { b = c.bounds; any = true; }
			else b.Encapsulate(c.bounds);
		}
		// With no solid collider, the transform position is used instead.
		if (!any) return player.transform.position;
		return b.center;
	}

	public static bool TryUse()
	{
		if (Dialog.Open) return false;

		// A leading slash finds only a root object named Player, not a child with that name.
		GameObject player = GameObject.Find("/Player");
		if (player == null) return false;
		Vector2 at = Feet(player);
		string facing = Movement.player_anim_direction;

		foreach (Sign sign in all) {
			if (sign == null) continue;
			if (!sign.PlayerInZone) continue;
			// Signs with no pages are skipped so an empty dialog never opens.
			if (sign.lines == null || sign.lines.Length == 0) continue;
			// Unlike shopkeepers, the needed direction comes from where the sign sits relative to
			// the player, not from a set facing.
			if (Toward(sign.Middle() - at) != facing) continue;

			Dialog.ShowSign(sign.lines);
			return true;
		}
		return false;
	}
}
