using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A chat bubble above a character, built from the pieces of UI/bulle.
//
// The bubble lives on one shared ScreenSpaceOverlay canvas and is never a
// child of the character: every LateUpdate it is moved to the head's screen
// position, and the canvas scale follows the camera so the art keeps whole
// pixels.
[DefaultExecutionOrder(1000)]
public class ChatBubble : MonoBehaviour
{
	const int CornerW = 6;
	const int TopH = 6;
	const int BottomH = 15;
	const int DotW = 10;
	const int DotH = 15;
	const int PadSide = 6;
	const int PadTop = 2;
	const int PadBottom = 7;
	const int MiddleExtra = 1;
	const float FontSize = 7f;
	const int MultiLineTopPad = 4;
	const int TextRaise = 5;
	const int DotRaise = 15;
	const float NoLimit = 32767f;
	const float MinTextW = 14f;
	const float MaxTextW = 100f;

	const int SortingOrder = 90;

	// Pixels per unit of the bubble art; the canvas scale is the camera's
	// pixels per unit divided by this, rounded.
	const float ArtPPU = 16f;
	static Canvas canvas;
	static CanvasScaler scaler;

	RectTransform root;
	TextMeshProUGUI label;
	Vector3 head;

	// When the bubble was shown; it hides after Chat.BubbleSeconds.
	float shownAt = -999f;

	public void Show(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			Hide();
			return;
		}
		if (root == null && !Build())
			return;

		label.text = text;
		// Width is capped at MaxTextW so long text wraps; the height is left unbounded.
		Vector2 want = label.GetPreferredValues(text, MaxTextW, NoLimit);
		float w = Mathf.Clamp(want.x, MinTextW, MaxTextW);
		// At least one line high.
		float h = Mathf.Max(want.y, FontSize);
		label.rectTransform.sizeDelta = new Vector2(w, h);

		// The text plus its paddings, with extra room on top once it wraps.
		float multi = h > FontSize * 1.2f ? MultiLineTopPad : 0f;
		// Height is at least BottomH + TopH = 21 so the corners never overlap; 20 wide text gives
		// a 32 wide root.
		root.sizeDelta = new Vector2(w + PadSide * 2,
			Mathf.Max(h + PadTop + PadBottom + multi, BottomH + TopH) + MiddleExtra);

		Debug.Log("[ChatBubble] \"" + text + "\" want=" + want.x.ToString("0.#") + "x" + want.y.ToString("0.#") +
			" root=" + root.sizeDelta.x.ToString("0.#") + "x" + root.sizeDelta.y.ToString("0.#") +
			" canvasScale=" + (scaler == null ? -1f : scaler.scaleFactor).ToString() +
			" orthoSize=" + (Camera.main == null ? -1f : Camera.main.orthographicSize).ToString() +
			" screenH=" + Screen.height.ToString() +
			" pieces=" + (root.childCount - 1));
		shownAt = Time.time;
		root.gameObject.SetActive(true);
	}

	public void Hide()
	{
		if (root != null)
			root.gameObject.SetActive(false);
		shownAt = -999f;
	}

	// Height of the bubble's anchor above the character's position.
	public static float HeadHeight = 0.55f;
	// Rounds the anchor to whole screen pixels instead of letting it slide.
	public static bool Snap = false;

	void Update()
	{
		// The anchor is read here and used in LateUpdate, which runs at order 1000 after the
		// character has moved.
		head = transform.position + Vector3.up * HeadHeight;
	}

	void LateUpdate()
	{
		if (root == null || !root.gameObject.activeSelf)
			return;
		// A bubble shown again resets shownAt, so the 9.2 seconds count from the newest line.
		if (Time.time - shownAt > Chat.BubbleSeconds)
		{
			Hide();
			return;
		}

		Camera cam = Camera.main;
		if (cam == null)
			return;
		MatchWorldScale(cam);
		// Screen pixels per world unit: 720 high with ortho size 5 gives 72.
		float ppu = Screen.height / (2f * cam.orthographicSize);
		Vector3 p = new Vector3(
			Screen.width * 0.5f + (head.x - MainCamera.Pos.x) * ppu,
			Screen.height * 0.5f + (head.y - MainCamera.Pos.y) * ppu, 0f);
		root.position = Snap ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), 0f) : p;
	}

	static void MatchWorldScale(Camera cam)
	{
		if (scaler == null || !cam.orthographic)
			return;
		float ppu = Screen.height / (2f * cam.orthographicSize);
		// 72 / 16 = 4.5 rounds to 4; never below 1, so a zoomed-out camera keeps the art at least
		// full size.
		float factor = Mathf.Max(1f, Mathf.Round(ppu / ArtPPU));
		if (!Mathf.Approximately(scaler.scaleFactor, factor))
			scaler.scaleFactor = factor;
	}

	void OnDestroy()
	{
		// The bubble sits on the shared canvas, not under this object, so it has to be destroyed
		// by hand.
		if (root != null)
			Destroy(root.gameObject);
	}

	// The balloon: corners, edges and middle anchored to the root's sides, the
	// dot centred under it, and the text on top.
	bool Build()
	{
		if (!MakeCanvas())
			return false;
		Sprite[] art = Resources.LoadAll<Sprite>("UI/bulle");
		if (art == null || art.Length == 0)
		{
			Debug.LogError("[ChatBubble] no sprites in Resources/UI/bulle - the sheet must be imported as Multiple and sliced.", this);
			return false;
		}
		root = Rect("ChatBubble", canvas.transform);
		root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
		// Pivot at the bottom centre, so the bubble grows upward from the head point.
		root.pivot = new Vector2(0.5f, 0f);
		Piece(art, "bulle_topleft", 0f, 1f, 0f, 1f, 0f, -TopH, CornerW, 0f);
		Piece(art, "bulle_topright", 1f, 1f, 1f, 1f, -CornerW, -TopH, 0f, 0f);
		Piece(art, "bulle_topcenter", 0f, 1f, 1f, 1f, CornerW, -TopH, -CornerW, 0f);
		Piece(art, "bulle_bottomleft", 0f, 0f, 0f, 0f, 0f, 0f, CornerW, BottomH);
		Piece(art, "bulle_bottomright", 1f, 0f, 1f, 0f, -CornerW, 0f, 0f, BottomH);
		Piece(art, "bulle_bottomcenter", 0f, 0f, 1f, 0f, CornerW, 0f, -CornerW, BottomH);
		Piece(art, "bulle_middleleft", 0f, 0f, 0f, 1f, 0f, BottomH, CornerW, -TopH);
		Piece(art, "bulle_middleright", 1f, 0f, 1f, 1f, -CornerW, BottomH, 0f, -TopH);
		Piece(art, "bulle_middlecenter", 0f, 0f, 1f, 1f, CornerW, BottomH, -CornerW, -TopH);
		// The dot is 10 wide, centred on the bottom edge: offsets -5 to 5.
		Piece(art, "bulle_dot", 0.5f, 0f, 0.5f, 0f, -DotW / 2f, 0f, DotW / 2f, DotH);
		label = Text();
		// Stays hidden until Show fills it and sizes it.
		root.gameObject.SetActive(false);
		return true;
	}

	// One canvas for every bubble, kept across scenes.
	bool MakeCanvas()
	{
		if (canvas != null)
			return true;
		GameObject go = new GameObject("ChatBubbles");
		// The canvas outlives scenes, while each bubble dies with its character.
		DontDestroyOnLoad(go);
		canvas = go.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		canvas.sortingOrder = SortingOrder;
		scaler = go.AddComponent<CanvasScaler>();
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
		// MatchWorldScale sets the real factor once a camera is there.
		scaler.scaleFactor = 1f;
		return true;
	}

	RectTransform Rect(string name, Transform parent)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go.GetComponent<RectTransform>();
	}

	RectTransform Piece(Sprite[] art, string spriteName, float aMinX, float aMinY, float aMaxX, float aMaxY,
		float offMinX, float offMinY, float offMaxX, float offMaxY)
	{
		RectTransform rt = Rect(spriteName, root);
		rt.anchorMin = new Vector2(aMinX, aMinY);
		rt.anchorMax = new Vector2(aMaxX, aMaxY);
		rt.offsetMin = new Vector2(offMinX, offMinY);
		rt.offsetMax = new Vector2(offMaxX, offMaxY);
		Image image = rt.gameObject.AddComponent<Image>();
		image.raycastTarget = false;
		image.sprite = Find(art, spriteName);
		// Simple, not Sliced: each piece is stretched whole to its rectangle.
		image.type = Image.Type.Simple;
		if (image.sprite == null)
			Debug.LogWarning("[ChatBubble] no sprite named " + spriteName +
				" in Resources/UI/bulle - pieces are found by NAME, so re-slicing " +
				"the sheet is safe but renaming a slice is not.", this);
		return rt;
	}

	static Sprite Find(Sprite[] art, string spriteName)
	{
		foreach (Sprite piece in art)
			if (piece.name == spriteName)
				return piece;
		return null;
	}

	TextMeshProUGUI Text()
	{
		RectTransform rt = Rect("Text", root);
		// Anchored at the bottom centre of the balloon, above the dot rows.
		rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
		rt.pivot = new Vector2(0.5f, 0f);
		// 12 pixels up clears the bottom row and the dot.
		rt.anchoredPosition = new Vector2(0f, 12f);
		TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
		// Size, colour and alignment are set after the style so they override it.
		TextStyle.Apply(t, TextStyle.Bubble);
		t.fontSize = FontSize;
		t.color = Color.black;
		t.alignment = TextAlignmentOptions.Center;
		// A bubble says what was typed, not what richtext turns <i> into, and
		// auto-sizing would shrink a long line to fit instead of wrapping it.
		t.raycastTarget = false;
		t.richText = false;
		t.enableAutoSizing = false;
		return t;
	}
}
