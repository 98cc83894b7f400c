using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpriteFlash : MonoBehaviour
{
	// Alpha the sprites return to between and after the blinks.
	public float baseAlpha = 1f;

	SpriteRenderer[] parts;
	Coroutine running;

	void Awake()
	{
		Refresh();
	}

	// Call again when child sprites change, so they are part of the same fade.
	public void Refresh()
	{
		parts = BodyParts(gameObject);
	}

	// Every renderer of the body and its children, except the hitbox.
	public static SpriteRenderer[] BodyParts(GameObject on)
	{
		var list = new List<SpriteRenderer>();
		foreach (var r in on.GetComponentsInChildren<SpriteRenderer>(true))
		{
			if (r == null)
				continue;
			// Matched by object name only, so a renamed hitbox object would blink with the body.
			if (r.gameObject.name == "Hitbox")
				continue;
			list.Add(r);
		}
		return list.ToArray();
	}

	// Applied at once unless a blink is running; the blink then ends on it.
	public void SetBaseAlpha(float a)
	{
		baseAlpha = a;
		if (running == null)
			SetAlpha(a);
	}

	// Blinks between invisible and the base alpha over the whole duration.
	// Calling it again restarts the blinking.
	public void Play(float duration, int times)
	{
		if (parts == null || parts.Length == 0)
			return;
		if (running != null)
			StopCoroutine(running);
		running = StartCoroutine(Blink(duration, times));
	}

	// Disabling the object stops the blink mid-way; it ends here instead, on the base alpha.
	void OnDisable()
	{
		if (running == null)
			return;
		running = null;
		SetAlpha(baseAlpha);
	}

	IEnumerator Blink(float duration, int times)
	{
		// With times 0 or less the loop never runs and the sprites simply go back to the base
		// alpha.
		float half = duration / (times * 2f);
		for (int i = 0; i < times; i++)
		{
			SetAlpha(0f);
			yield return new WaitForSeconds(half);
			SetAlpha(baseAlpha);
			yield return new WaitForSeconds(half);
		}
		// The last blink ends visible.
		SetAlpha(baseAlpha);
		// Cleared last, so SetBaseAlpha applies at once again only after the final alpha is set.
		running = null;
	}

	void SetAlpha(float a)
	{
		foreach (var r in parts)
		{
			if (r == null)
				continue;
			Color c = r.color;
			c.a = a;
			r.color = c;
		}
	}
}
