using UnityEngine;

/*
  A strip of a sprite that can be made as long as needed without stretching it: the
  sprite is tiled rather than scaled, and in play mode it scrolls sideways.

  Put this on a GameObject that has a SpriteRenderer with the sprite you want. The
  length is counted in copies of the sprite.
*/

[ExecuteAlways]
[RequireComponent(typeof(SpriteRenderer))]
public class LoopingSprite : MonoBehaviour
{
	[Tooltip("How wide the strip is drawn, counted in copies of the sprite.")]
	public float lengthInTiles = 4f;

	[Tooltip("Pixels of the source art per second.")]
	public float speed = 16f;
	public bool scrollRight = true;

	SpriteRenderer sr;
	Material mat;
	float offset;

	void Start()
	{
		Apply();
	}

	//re-applies the layout after an Inspector change
	void OnValidate()
	{
		Apply();
	}

	void Apply()
	{
		sr = GetComponent<SpriteRenderer>();
		if (sr == null || sr.sprite == null) return;
		// Kept at or above 0.1 so the tiled size never reaches zero or goes negative.
		if (lengthInTiles < 0.1f) lengthInTiles = 0.1f;

		//the sprite is one cell of a packed atlas, so the shader has to know where the
		//cell sits inside the texture and wrap inside that rectangle only
		sr.drawMode = SpriteDrawMode.Tiled;
		sr.tileMode = SpriteTileMode.Continuous;
		sr.size = new Vector2(sr.sprite.bounds.size.x * lengthInTiles, sr.sprite.bounds.size.y);

		Rect r = sr.sprite.textureRect;
		Texture tex = sr.sprite.texture;
		// The sprite's cell inside the atlas, normalised to 0..1; a 32×32 cell at (64,0) in a
		// 256×128 texture gives (0.25, 0, 0.125, 0.25).
		Vector4 rect = new Vector4(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height);

		// In edit mode only the tiled size is set, so no material is created outside play.
		if (!Application.isPlaying) return;

		if (mat == null) {
			//loaded from Resources so the shipped build includes it
			Shader sh = Resources.Load<Shader>("Shaders/ScrollingSprite");
			mat = new Material(sh);
			sr.material = mat;
		}
		mat.SetVector("_SpriteRect", rect);
	}

	void Update()
	{
		if (!Application.isPlaying || mat == null) return;
		if (sr == null || sr.sprite == null) return;

		//the scroll is held inside [0,1) so it keeps its precision however long it runs
		float step = speed / sr.sprite.textureRect.width;
		offset += (scrollRight ? -step : step) * Time.deltaTime;
		// Subtracting the floor also wraps negative values, so −0.2 becomes 0.8.
		offset -= Mathf.Floor(offset);
		mat.SetFloat("_ScrollOffset", offset);
	}
}
