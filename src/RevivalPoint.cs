using UnityEngine;

public class RevivalPoint : MonoBehaviour
{
	const float FrameTime = 0.08f;

	SpriteRenderer portal;
	Sprite[] frames;
	int frame;
	float next;

	void Awake()
	{
		portal = GetComponentInChildren<SpriteRenderer>(true);

		// Frames are ordered by the index MusicIcon.IndexOf gives each sprite rather than by load
		// order; sprites with a negative index are left out.
		Sprite[] all = Resources.LoadAll<Sprite>("Events/evento2");
		frames = new Sprite[all.Length];
		int last = -1;
		foreach (Sprite s in all) {
			int n = MusicIcon.IndexOf(s);
			if (n > last) last = n;
		}
		// Sized to the highest index, so gaps stay null and are skipped while animating; with no
		// indexed sprite the array is empty.
		frames = new Sprite[last + 1];
		foreach (Sprite s in all) {
			int n = MusicIcon.IndexOf(s);
			if (n >= 0) frames[n] = s;
		}

		if (frames.Length == 0)
			Debug.LogWarning("[RevivalPoint] nothing at Resources/Events/evento2 - the portal will not be drawn.", this);
	}

	void Update()
	{
		if (portal == null) return;

		//the portal is only shown while the player is down
		if (portal.enabled == Globals.alive) portal.enabled = !Globals.alive;

		//the animation only runs while it is shown
		if (Globals.alive || frames == null || frames.Length == 0) return;
		if (Time.time < next) return;
		next = Time.time + FrameTime;
		frame = (frame + 1) % frames.Length;
		if (frames[frame] != null) portal.sprite = frames[frame];
	}

	//a downed player who walks into the portal is revived
	void OnTriggerEnter2D(Collider2D other) { TryRevive(other); }
	/// <summary>
	/// Stay as well as Enter, so a player already standing in the portal when he falls is revived
	/// too.
	/// </summary>
	void OnTriggerStay2D(Collider2D other)  { TryRevive(other); }

	static void TryRevive(Collider2D other)
	{
		if (Globals.alive) return;
		if (other == null) return;
		if (other.GetComponentInParent<Movement>() == null) return;
		// Called again on every Stay until Globals.alive turns true.
		Death.Revive();
	}
}
