using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The pointing-hand sprite, taken from slice 1 of UI/menu_mains.
public static class MenuHand
{
	// Builds a free-standing Image child of the given panel with the given size.
	public static RectTransform Build(RectTransform parent, float w, float h)
	{
		var go = new GameObject("Hand", typeof(RectTransform));
		go.transform.SetParent(parent, false);
		var rt = go.GetComponent<RectTransform>();
		rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
		rt.pivot = new Vector2(0f, 1f);
		rt.sizeDelta = new Vector2(w, h);
		var img = go.AddComponent<Image>();
		img.raycastTarget = false;
		// Only the slice numbered 1 is used; if none is found the Image is left with no sprite.
		var glyph = Resources.LoadAll<Sprite>("UI/menu_mains")
			.FirstOrDefault(s => MusicIcon.IndexOf(s) == 1);
		if (glyph != null) { img.sprite = glyph; }
		else { Debug.LogWarning("[MenuHand] no slice numbered 1 in Resources/UI/menu_mains"); }
		return rt;
	}
}
