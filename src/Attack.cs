/*
 * Plays the local player's sword swing. Update drops the attack key while a chat, music, menu,
 * dialog, interaction, carry or crate state claims it, and starts the UpdateSkinAttack coroutine
 * only when Globals allows attacking. The coroutine locks movement and attacking, draws skeleton,
 * body, hairstyle, hat and weapon sprites frame by frame, arms the hitbox on the early frames,
 * then unlocks. RefreshSkin reloads the sprite sheets only when the global skin values differ from
 * those it last loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Attack : MonoBehaviour {
    
    /// <summary>
    /// These are the skin values the current sprite arrays were loaded for. loaded stays false
    /// until the first load, so the first RefreshSkin always loads, even when the globals equal
    /// these fields' defaults.
    /// </summary>
    private string loadedRace;
    private int loadedBody;
    private int loadedWeapon;
    private int loadedHairstyle;
    private bool loaded;

    /// <summary>
    /// One set is shared by every live hitbox frame of a swing and handed to SwingHit.Apply. It is
    /// cleared when a swing starts, not between frames.
    /// </summary>
    private readonly HashSet<string> alreadyHit = new HashSet<string>();

    /// <summary>
    /// RefreshSkin fills these arrays. Charset.AttackPart and Charset.WeaponAttack index into them.
    /// </summary>
    public Sprite[] skeleton;
    public Sprite[] body;
    public Sprite[] weapon;
    public Sprite[] hairstyle;

    void Start ()
    {
        RefreshSkin();

        var rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        }
    }


    void RefreshSkin()
    {
        if (loaded
            && loadedRace == Globals.race
            && loadedBody == Globals.skin_body
            && loadedWeapon == Globals.skin_weapon
            && loadedHairstyle == Globals.skin_hairstyle)
        {
            return;
        }

        loaded = true;
        loadedRace = Globals.race;
        loadedBody = Globals.skin_body;
        loadedWeapon = Globals.skin_weapon;
        loadedHairstyle = Globals.skin_hairstyle;

        // The numeric skins become folder names. For example, skin_body 27 loads every sprite
        // under Charsets/body/27.
        skeleton = Resources.LoadAll<Sprite>("Charsets/race/" + loadedRace);
        body = Resources.LoadAll<Sprite>("Charsets/body/" + loadedBody);
        weapon = Resources.LoadAll<Sprite>("Charsets/weapon/" + loadedWeapon);
        hairstyle = Resources.LoadAll<Sprite>("Charsets/hairstyle/" + loadedHairstyle);
    }

    void Update ()
    {
        if (Chat.Typing)
        {
            return;
        }

        if (Music.Active)
        {
            return;
        }

        // E is both attack and confirm: no attacking under a menu.
        if (MatchPrompt.Open || Dialog.Open || MainMenu.Open
            || MenuShop.Open || MenuInn.Busy)
        {
            return;
        }

        // The key is often still held when the dialog closes: without
        // this, a "no" would feed straight into an attack.
        if (Dialog.JustClosed)
        {
            return;
        }

        // When Interact.TryUse handles a confirm press, that press is consumed here, so an
        // interaction wins over a swing in the same frame.
        if (Keys.Confirm && Interact.TryUse())
        {
            return;
        }

        if (!Keys.AttackPressed)
        {
            return;
        }

        // A swing would mean nothing while carrying.
        if (Carry.HoldingAnything)
        {
            return;
        }

        if (Crate.Active)
        {
            return;
        }

        // canAttack stays false for a whole swing, so repeating the key cannot start a second
        // coroutine on top of the first.
        if (!Globals.preventEverything && Globals.canAttack)
        {
            StartCoroutine(UpdateSkinAttack());
        }
    }

    IEnumerator UpdateSkinAttack ()
    {
        Globals.canAttack = false;
        Globals.canMove = false;

        RefreshSkin();

        // Before the first frame, so the sound lands with the swing
        // rather than a beat behind it.
        Sfx.Play(gameObject, Sfx.Sword());

        var player_anim_direction = Movement.player_anim_direction;
        alreadyHit.Clear();

        // An unrecognised direction skips the loop, so the swing is only the sound followed by the
        // cleanup below.
        if (Charset.IsDir(player_anim_direction))
        {
            var hitbox = transform.Find("Hitbox");
            var weaponTr = transform.Find("Weapon");

            hitbox.localPosition =
                Charset.AttackHitboxOffset(player_anim_direction);
            weaponTr.localPosition =
                Charset.AttackWeaponOffset(player_anim_direction);

            for (var i = 0; i < Charset.AttackFrames; i++)
            {
                // Frames 0..4 carry the live hitbox, 5..8 are the recovery.
                SetPartsForAttack(player_anim_direction, i);
                weaponTr.GetComponent<SpriteRenderer>().sprite =
                    weapon[Charset.WeaponAttack(player_anim_direction, i)];

                // Frames whose index is below AttackHitboxFrames enable the collider and its
                // sprite. Later frames turn both off.
                var on = i < Charset.AttackHitboxFrames;
                var attackCollider = hitbox.GetComponent<BoxCollider2D>();
                attackCollider.enabled = on;
                hitbox.GetComponent<SpriteRenderer>().enabled = on;

                if (on)
                {
                    SwingHit.Apply(attackCollider, Globals.uid, alreadyHit);
                }

                yield return new WaitForSeconds(Charset.AttackFrameTime);
            }
        }

        // This turns the hitbox off on every path, including when the loop never ran.
        transform.Find("Hitbox").GetComponent<BoxCollider2D>().enabled = false;
        transform.Find("Hitbox").GetComponent<SpriteRenderer>().enabled = false;

        // Movement returns 0.05 s before attacking does, so a new swing cannot begin on the very
        // next frame.
        Globals.canMove = true;

        yield return new WaitForSeconds(0.05f);

        Globals.canAttack = true;
        yield return null;
    }

    /// <summary>
    /// One frame index drives skeleton, body, hairstyle and hat so the layers stay aligned. The
    /// weapon takes its own index from Charset.WeaponAttack.
    /// </summary>
    void SetPartsForAttack (string facing, int attackFrame)
    {
        var f = Charset.AttackPart(facing, attackFrame);

        transform.Find("Skeleton").GetComponent<SpriteRenderer>().sprite = skeleton[f];
        transform.Find("Body").GetComponent<SpriteRenderer>().sprite = body[f];
        transform.Find("Hairstyle").GetComponent<SpriteRenderer>().sprite = hairstyle[f];
        Charset.Hat(transform, Globals.skin_head, f);
    }

}
