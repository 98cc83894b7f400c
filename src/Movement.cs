using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

public class Movement : MonoBehaviour
{
    public float horizontalInput;
    public float verticalInput;

    public float PlayerSpeed = 6.6f;

    public Rigidbody2D rb;

    public Camera Camera;

    private Tilemap tilemap;

    public static string player_anim_direction = "";

    public int player_anim_state = 0;

    public int player_anim_proc = 0;

    private string firstKeyPressed = "";

    // Held state of the four movement keys, read from Keys.RightHeld/LeftHeld/UpHeld/DownHeld.
    bool isRightPressed = false;
    bool isLeftPressed = false;
    bool isUpPressed = false;
    bool isDownPressed = false;

    int increment = 0;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        tilemap = GameObject.Find("/Map/Grid/Floor").GetComponent<Tilemap>();
    }

    // Arriving on a map: stand where the save, the login or the trip says, facing that way.
    private void Start()
    {
        transform.position = new Vector3(Globals.g_pos_x, Globals.g_pos_y, transform.position.z);
        player_anim_direction = Globals.g_pos_dir;
    }

    void FixedUpdate()
    {
        // While any overlay has the keyboard, the input is zeroed, which stops the character and
        // shows the idle state.
        if (!Globals.preventEverything && Globals.canMove && !Chat.Typing && !Music.Active && !Dialog.Open && !MainMenu.Open)
        {
            isRightPressed = Keys.RightHeld;
            isLeftPressed = Keys.LeftHeld;
            isUpPressed = Keys.UpHeld;
            isDownPressed = Keys.DownHeld;

            // Opposing keys cancel out. Holding Right and Left together gives 0.
            horizontalInput = (isRightPressed ? 1 : 0) - (isLeftPressed ? 1 : 0);
            verticalInput = (isUpPressed ? 1 : 0) - (isDownPressed ? 1 : 0);

            // If the player has not already pressed a key and has begun to press (any) direction

            if (horizontalInput != 0 && firstKeyPressed == "")
            {
                // Set the first key pressed, based on the player's movement input

                firstKeyPressed = horizontalInput > 0 ? "right" : "left";
            }
            else if (verticalInput != 0 && firstKeyPressed == "")
            {
                firstKeyPressed = verticalInput > 0 ? "up" : "down";
            }

            // If the player presses a directional key, set the animation direction

            if (horizontalInput != 0 || verticalInput != 0)
            {
                // Facing follows the first key pressed rather than the latest one, so a diagonal
                // keeps its original facing.
                if (firstKeyPressed == "right" || firstKeyPressed == "left")
                {
                    player_anim_direction = firstKeyPressed;
                }
                else if (firstKeyPressed == "up" || firstKeyPressed == "down")
                {
                    player_anim_direction = firstKeyPressed;
                }
            }

            if (horizontalInput == 0 && verticalInput == 0)
            {
                // Player has let go of any key
                // Reset the first key pressed [units are no longer holding any keys]

                firstKeyPressed = "";
            }

            // If the player is holding a key and has released a key, override with the other key being held (e.g. right => down, right => left)
            if (firstKeyPressed == "right" && !isRightPressed)
            {
                // When the facing key is released, facing moves to another held key. Vertical keys
                // take priority after a horizontal release, and horizontal keys after a vertical
                // one.
                firstKeyPressed = isDownPressed ? "down" : (isUpPressed ? "up" : (isLeftPressed ? "left" : ""));
            }
            else if (firstKeyPressed == "left" && !isLeftPressed)
            {
                firstKeyPressed = isDownPressed ? "down" : (isUpPressed ? "up" : (isRightPressed ? "right" : ""));
            }
            else if (firstKeyPressed == "up" && !isUpPressed)
            {
                firstKeyPressed = isRightPressed ? "right" : (isLeftPressed ? "left" : (isDownPressed ? "down" : ""));
            }
            else if (firstKeyPressed == "down" && !isDownPressed)
            {
                firstKeyPressed = isRightPressed ? "right" : (isLeftPressed ? "left" : (isUpPressed ? "up" : ""));
            }

            // Make sure there is an override if the player is holding one (or more) keys
            if (firstKeyPressed != "")
            {
                player_anim_direction = firstKeyPressed;
            }
        }
        else
        {
            horizontalInput = 0;
            verticalInput = 0;
        }

        // Emphasis on idle

        if (horizontalInput == 0 && verticalInput == 0)
        {
            player_anim_state = 0;
        }
        else
        {
            player_anim_state = 1;
        }

        // Crate only covers the four directions Crate.Draw knows about.
        if (Charset.IsDir(player_anim_direction))
        {
            // When the player is not moving toward the facing direction, frame 1 (legs in) is
            // drawn.
            Crate.Draw(transform, player_anim_direction, MovingTowardFacing(player_anim_direction) ? player_anim_proc : 1);
        }

        if (Globals.canMove)
        {
            // Resets any offset an attack frame may have left on the weapon.
            transform.Find("Weapon").localPosition = new Vector3(0.0f, 0.0f, 0.0f);

            UpdateWalkingState();

            UpdateSkin();
        }

        float speed = PlayerSpeed;
        if (Carry.HoldingAnything) speed *= 0.6f;              // carrying something is slow
        if (Crate.Active) speed *= 0.5f;                        // so is moving in a crate
        // The vector is normalized so diagonals are not faster than straight moves. Carrying
        // inside a crate stacks the factors: 6.6 * 0.6 * 0.5 = 1.98.
        rb.linearVelocity = new Vector2(horizontalInput, verticalInput).normalized * speed;
    }

    void UpdateWalkingState()
    {
        if (verticalInput != 0 || horizontalInput != 0)
        {
            // The cycle is 28 fixed steps: frame 0 on ticks 0-6, frame 2 on ticks 15-20, and frame
            // 1 on ticks 7-14 and 21-27.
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
            // Stopping restarts the cycle, so the next step begins on frame 0.
            increment = 0;
        }
    }

    /// <summary>
    /// Sets the sprites of the character's layers for whichever way it is facing and the current
    /// walk frame.
    /// </summary>
    public void UpdateSkin()
    {
        // A direction Charset does not know about never reaches Part() to index with.
        string dir = player_anim_direction;
        if (!Charset.IsDir(dir)) return;
        if (Crate.Active) return;   // the crate replaces the body while it is active

        int frame = MovingTowardFacing(dir) ? player_anim_proc : 1;
        // Sheets are loaded by path on every call. All four sheets must contain the index
        // Charset.Part returns, or the indexing below throws.
        Sprite[] race_skin = Resources.LoadAll<Sprite>("Charsets/race/" + Globals.race);
        Sprite[] body_skin = Resources.LoadAll<Sprite>("Charsets/body/" + Globals.skin_body.ToString());
        Sprite[] weapon_skin = Resources.LoadAll<Sprite>("Charsets/weapon/" + Globals.skin_weapon.ToString());
        Sprite[] hairstyle_skin = Resources.LoadAll<Sprite>("Charsets/hairstyle/" + Globals.skin_hairstyle.ToString());

        int part = Charset.Part(dir, frame);
        transform.Find("Skeleton").GetComponent<SpriteRenderer>().sprite = race_skin[part];
        transform.Find("Body").GetComponent<SpriteRenderer>().sprite = body_skin[part];
        transform.Find("Hairstyle").GetComponent<SpriteRenderer>().sprite = hairstyle_skin[part];
        // The weapon has its own frame layout, so it uses WeaponWalk instead of part.
        transform.Find("Weapon").GetComponent<SpriteRenderer>().sprite = weapon_skin[Charset.WeaponWalk(dir, frame)];
        Charset.Hat(transform, Globals.skin_head, part);
    }

    /// <summary>
    /// True when the input is moving toward that direction. Decides frames 0 and 2 (two legs out)
    /// versus frame 1 (legs in).
    /// </summary>
    bool MovingTowardFacing(string dir)
    {
        if (dir == "down")  return verticalInput < 0;
        if (dir == "up")    return verticalInput > 0;
        if (dir == "right") return horizontalInput > 0;
        if (dir == "left")  return horizontalInput < 0;
        return false;
    }

    bool IsWithinTilemap(Vector2 position)
    {
        Vector3Int cellPosition = tilemap.WorldToCell(position);
        return tilemap.HasTile(cellPosition);
    }
}
