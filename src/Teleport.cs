using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

//A spot on the map that leads to another one: stand in it and press the use key.
public class Teleport : MonoBehaviour
{
	[Header("Destination")]
	[Tooltip("Path under Scenes/World/, e.g. Vesparae/Western Noxiromel/Namia/Plaine")]
	public string teleportToScene;
	public float coordX;
	public float coordY;

	//direction the player faces on arrival
	public string coordDir = "down";

	static readonly List<Teleport> all = new List<Teleport>();

	//true while the player has touched the trigger box within the last moment
	public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }
	float inZoneAt = -1f;

	void OnEnable()  { all.Add(this); }
	void OnDisable() { all.Remove(this); }

	void OnTriggerStay2D(Collider2D other)
	{
		// Only the player's solid body counts, not his own trigger boxes.
		if (other == null || other.isTrigger) return;
		if (other.GetComponentInParent<Movement>() == null) return;
		inZoneAt = Time.time;
	}

	//the first teleport the player stands in takes him
	public static bool TryUse()
	{
		foreach (Teleport t in all) {
			if (t == null || !t.PlayerInZone) continue;
			if (string.IsNullOrEmpty(t.teleportToScene)) continue;
			t.StartCoroutine(t.Travel());
			return true;
		}
		return false;
	}

	IEnumerator Travel()
	{
		// The loading screen fades in (and shuts the input gate) before the map goes.
		Loading.open = true;
		yield return new WaitForSeconds(0.4f);

		// Where the next map puts him, set just before the load like every other way of travelling.
		Globals.g_map = teleportToScene;
		Globals.g_pos_x = coordX;
		Globals.g_pos_y = coordY;
		Globals.g_pos_dir = coordDir;
		Movement.player_anim_direction = coordDir;
		SceneManager.LoadScene("Scenes/World/" + teleportToScene);
	}
}
