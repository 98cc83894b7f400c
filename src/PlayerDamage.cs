using TMPro;
using UnityEngine;

/// <summary>
/// Taking a hit: contact damage from chasing enemies, a short invulnerability
/// with a blinking sprite, and slow regeneration in safe zones.
/// </summary>
public class PlayerDamage : MonoBehaviour
{
    /// <summary>
    /// Seconds of invulnerability after being hit. Stops an enemy standing on
    /// you from dealing 60 hits in 60 frames.
    /// </summary>
    [Tooltip("Seconds of invulnerability after being hit. Stops an enemy standing on you from dealing 60 hits in 60 frames.")]
    public float invulnerableFor = 1f;

    /// <summary>How many times the sprite blinks during that second.</summary>
    [Tooltip("How many times the sprite blinks during that second.")]
    public int flashes = 4;

    float safeUntil;
    SpriteFlash flash;
    Collider2D body;
    /// <summary>
    /// Only 8 overlaps are read per frame, and any beyond that are ignored for this frame.
    /// </summary>
    readonly Collider2D[] touching = new Collider2D[8];
    ContactFilter2D anything;

    /// <summary>
    /// Time.time is scaled time, so pausing time scale stretches the invulnerability window.
    /// </summary>
    public bool Invulnerable => Time.time < safeUntil;

    void Awake()
    {
        flash = GetComponent<SpriteFlash>();
        if (flash == null) flash = gameObject.AddComponent<SpriteFlash>();

        // Triggers count too, so an enemy's trigger collider is found as well.
        body = GetComponent<Collider2D>();
        if (body == null) Debug.LogError("[PlayerDamage] no Collider2D on the Player.", this);
        anything = new ContactFilter2D { useTriggers = true };
    }

    void Update()
    {
        // Regeneration runs before the early returns, so it continues during invulnerability.
        Regen();

        if (Invulnerable || !Globals.alive || body == null) return;
        if (CarriedBody.Carried) return;   // no contact damage while being carried

        int n = body.Overlap(anything, touching);
        for (int i = 0; i < n; i++)
        {
            var hit = touching[i] == null ? null : touching[i].GetComponentInParent<NetEnemy>();
            // Only enemies that are alive and chasing deal damage, and at most one hit lands per
            // frame.
            if (hit == null || hit.IsDead) continue;
            // IsChasing means it is actually after you. Touching an enemy that is
            // just standing there should not hurt, or every map is a minefield.
            if (!hit.IsChasing) continue;

            // Defence comes off here.
            Hit(Combat.Damage(hit.atk, Combat.MyDefense()));
            return;
        }
    }

    /// <summary>
    /// Slow HP recovery inside a safe zone, one point every <see cref="RegenSeconds"/>.
    ///
    /// <para>
    /// Client-side. If it ever becomes a number somebody can forge, move it
    /// to the server.
    /// </para>
    /// </summary>
    const float RegenSeconds = 2f;
    float regenTimer;

    /// <summary>
    /// Leaving the zone, dying or reaching max HP resets the timer, so partial progress is lost.
    /// </summary>
    void Regen()
    {
        if (MapConfig.Current == null || !MapConfig.Current.safeZone || !Globals.alive || Globals.currentHP >= Globals.maxHP)
        {
            regenTimer = 0f;
            return;
        }

        regenTimer += Time.deltaTime;
        if (regenTimer < RegenSeconds) return;
        // Subtracting instead of zeroing carries over the remainder. A 2.1 s total keeps 0.1 s
        // toward the next point.
        regenTimer -= RegenSeconds;
        Globals.currentHP++;
    }

    public void Hit(int amount)
    {
        // Hits during the window are dropped entirely, not queued.
        if (Invulnerable) return;

        Globals.currentHP -= amount;
        // HP is clamped at 0. Life then sets alive to false on its next fixed step.
        if (Globals.currentHP < 0) Globals.currentHP = 0;
        safeUntil = Time.time + invulnerableFor;
        flash.Play(invulnerableFor, flashes);
        Sfx.Play(gameObject, "Hurt");

        // Any carried object is dropped as soon as the hit lands.
        Carry.DropNow();

        // Report the hit and save at once, so the wound survives a logout.
        if (NetSync.instance != null)
        {
            NetSync.instance.ReportHurt(invulnerableFor);
            NetSync.instance.PersistNow();
        }
    }
}
