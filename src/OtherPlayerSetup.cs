using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Drives a remote player's character: walk animation, crate, name tag and skin.
/// </summary>
public class OtherPlayerSetup : MonoBehaviour
{
    public string uid = "";
    public string nickname = "";
    public string race = "";
    public int increment = 0;   //the working frame for animation frame calculations in UpdateWalkingState()

    public int skin_head = 0; //stored properties used to load sprite componenents for the body of the player
    public int skin_hairstyle = 0;
    public int skin_body = 0;
    public int skin_weapon = 0;

    public string g_pos_dir = ""; //working variable to store the direction data for this particular non-controlled character

    public float g_pos_x = 0.0f;    //working variable to store the position of this particular non-controlled character
    public float g_pos_y = 0.0f;

    public int player_anim_state = 0;   // 0 = idle, 1 = moving (matches Movement.cs)
    public int player_anim_proc = 0;    //working variable used in UpdateWalkingState()

    public string player_anim_direction = "";   //stored from g_pos_dir (value sent over network)

    // Movement on both axes, used to pick walk frames: frame 0/2 = legs out while moving, frame 1 = legs in when not.
    public float horizontalInput = 0.0f;
    public float verticalInput = 0.0f;

    /// <summary>Whether this player is drawn as a crate. Applied in FixedUpdate.</summary>
    public bool boxed;
    public int attackFrame = -1;

    CrateBody crate;
    NameTag nameTag;

    void FixedUpdate()
    {
        // Direction comes from the network fields each tick, and the animation state is derived
        // locally.
        player_anim_direction = g_pos_dir;

        // Weapon is the facing-mirrored child; reset its offset, which an attack frame may have moved.
        transform.Find("Weapon").localPosition = new Vector3(0.0f, 0.0f, 0.0f);

        UpdateWalkingState();

        // The crate and name tag components are added lazily on the first tick.
        if (crate == null) crate = gameObject.AddComponent<CrateBody>();
        // Frame 1 (LEGS IN) when standing, matching Movement.cs.
        int frame = horizontalInput != 0 || verticalInput != 0 ? player_anim_proc : 1;
        crate.Set(boxed, player_anim_direction, frame);

        UpdateName();
        // While boxed, the crate draws the body and the skin is left as it was.
        if (boxed) return;

        UpdateSkin();
    }

    /// <summary>
    /// Hides the prefab's own PlayerName child and shows this player's nickname in a
    /// <see cref="NameTag"/> instead, except while boxed.
    /// </summary>
    void UpdateName()
    {
        var prefabName = transform.Find("PlayerName");
        // The prefab's own name child is turned off once, so it never doubles with the NameTag.
        if (prefabName != null && prefabName.gameObject.activeSelf) prefabName.gameObject.SetActive(false);

        if (nameTag == null) nameTag = gameObject.AddComponent<NameTag>();
        nameTag.Show(nickname, !boxed);
    }

    void UpdateWalkingState()
    {
        // This cycle is identical to Movement.UpdateWalkingState: 28 steps, frame 0 on ticks 0-6
        // and frame 2 on ticks 15-20.
        if (verticalInput != 0 || horizontalInput != 0)
        {
            if (increment < 7)
            {
                player_anim_proc = 0;
            }
            else if (increment > 14 && increment < 21)
            {
                player_anim_proc = 2;
            }
            else
            {
                player_anim_proc = 1;
            }

            increment++;

            if (increment >= 28)
            {
                increment = 0;
            }
        }
        else
        {
            increment = 0;
        }
    }

    private void UpdateSkin()
    {
        // anything that is not a known direction leaves the skin as it is
        // for this frame
        string dir = player_anim_direction;
        if (!Charset.IsDir(dir)) return;
        Sprite[] race_skin = Resources.LoadAll<Sprite>("Charsets/race/" + race);
        Sprite[] body_skin = Resources.LoadAll<Sprite>("Charsets/body/" + skin_body.ToString());
        Sprite[] weapon_skin = Resources.LoadAll<Sprite>("Charsets/weapon/" + skin_weapon.ToString());
        Sprite[] hairstyle_skin = Resources.LoadAll<Sprite>("Charsets/hairstyle/" + skin_hairstyle.ToString());

        // An attack frame of 0 or more overrides the walk frames and moves the weapon. The next
        // tick resets that offset in FixedUpdate.
        if (attackFrame >= 0)
        {
            // Every sheet must contain the attack index, or the indexing throws.
            int attackPart = Charset.AttackPart(dir, attackFrame);
            transform.Find("Skeleton").GetComponent<SpriteRenderer>().sprite = race_skin[attackPart];
            transform.Find("Body").GetComponent<SpriteRenderer>().sprite = body_skin[attackPart];
            transform.Find("Hairstyle").GetComponent<SpriteRenderer>().sprite = hairstyle_skin[attackPart];
            transform.Find("Weapon").GetComponent<SpriteRenderer>().sprite = weapon_skin[Charset.WeaponAttack(dir, attackFrame)];
            Charset.Hat(transform, skin_head, attackPart);
            transform.Find("Weapon").localPosition = Charset.AttackWeaponOffset(dir);
            return;
        }

        // Only motion toward the facing direction animates the legs. Sideways or backward motion
        // shows frame 1.
        int frame = MovingTowardFacing(dir) ? player_anim_proc : 1;
        int part = Charset.Part(dir, frame);
        transform.Find("Skeleton").GetComponent<SpriteRenderer>().sprite = race_skin[part];
        transform.Find("Body").GetComponent<SpriteRenderer>().sprite = body_skin[part];
        transform.Find("Hairstyle").GetComponent<SpriteRenderer>().sprite = hairstyle_skin[part];
        transform.Find("Weapon").GetComponent<SpriteRenderer>().sprite = weapon_skin[Charset.WeaponWalk(dir, frame)];
        Charset.Hat(transform, skin_head, part);
    }

    /// <summary>True when this player is moving toward that direction.</summary>
    bool MovingTowardFacing(string dir)
    {
        if (dir == "down")  return verticalInput < 0;
        if (dir == "up")    return verticalInput > 0;
        if (dir == "right") return horizontalInput > 0;
        if (dir == "left")  return horizontalInput < 0;
        return false;
    }
}
