using UnityEngine;

/// <summary>
/// A character drawn as a crate: the body's layers are hidden and one crate sprite stands in for
/// them, with a frame per facing and step from Charsets/crate when the sheet has them.
/// HoldOffset moves the crate off the character's position while somebody carries him.
/// </summary>
public class CrateBody : MonoBehaviour
{
    private const string Sheet = "Charsets/crate";
    private static readonly string[] Layers = { "Skeleton", "Body", "Hairstyle", "Weapon", "Head" };

    public Vector2 HoldOffset;

    private SpriteRenderer crate;
    private Sprite[] frames;
    private bool boxed;

    public bool Boxed { get { return boxed; } }

    public void Set(bool boxed, string dir, int frame)
    {
        if (boxed && crate == null) Build();
        if (boxed != this.boxed)
        {
            this.boxed = boxed;
            foreach (string layer in Layers)
            {
                Transform t = transform.Find(layer);
                SpriteRenderer r = t == null ? null : t.GetComponent<SpriteRenderer>();
                // The hat's own rule switches the head back on at the next skin update.
                if (r != null) r.enabled = !boxed;
            }
            if (crate != null) crate.enabled = boxed;
        }
        if (!boxed || frames.Length == 0) return;
        int part = Charset.Part(dir, Mathf.Clamp(frame, 0, 2));
        crate.sprite = part < frames.Length ? frames[part] : frames[0];
    }

    private void Build()
    {
        GameObject go = new GameObject("Crate");
        go.transform.SetParent(transform, false);
        crate = go.AddComponent<SpriteRenderer>();
        crate.enabled = false;
        frames = Resources.LoadAll<Sprite>(Sheet);
        if (frames == null) frames = new Sprite[0];
    }

    private void LateUpdate()
    {
        // After the carrier's LateUpdate work has set the offset for this frame.
        if (crate != null) crate.transform.localPosition = new Vector3(HoldOffset.x, HoldOffset.y, 0f);
    }
}
