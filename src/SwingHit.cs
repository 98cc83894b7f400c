using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What one frame of a swing hits: every enemy, and every player PvP lets us hit, under the live
/// hitbox, each once per swing. The damage is Combat's, shown as a number over the target and
/// reported through NetSync; a killed enemy puffs and gives its experience.
/// </summary>
public static class SwingHit
{
    public static void Apply(BoxCollider2D hitbox, string uid, HashSet<string> alreadyHit)
    {
        if (hitbox == null || NetSync.instance == null) return;
        Bounds b = hitbox.bounds;
        foreach (Collider2D c in Physics2D.OverlapBoxAll(b.center, b.size, 0f))
        {
            if (c == null || c == hitbox) continue;

            NetEnemy enemy = c.GetComponentInParent<NetEnemy>();
            if (enemy != null)
            {
                // Keyed by kind as well, so an enemy and a player can never share a key.
                if (enemy.IsDead || !alreadyHit.Add("enemy:" + enemy.id)) continue;
                bool crit;
                int damage = Combat.MyDamageTo(enemy.def, out crit);
                DamageNumber.Show(enemy.transform, damage);
                NetSync.instance.HitEnemy(enemy.id, damage);
                if (enemy.Hurt(damage, uid)) Reward(enemy.exp);
                continue;
            }

            RemotePlayerV2 other = c.GetComponentInParent<RemotePlayerV2>();
            if (other == null || c != other.Body || other.Uid == uid) continue;
            if (!other.Alive || other.Held || !Pvp.CanHit(other.Pvp)) continue;
            if (!alreadyHit.Add("player:" + other.Uid)) continue;
            bool pcrit;
            int hurt = Combat.MyDamageTo(Mathf.RoundToInt(other.Defense * Combat.PvpDefenseFactor), out pcrit);
            DamageNumber.Show(other.transform, hurt);
            NetSync.instance.HitPlayer(other.Uid, hurt);
        }
    }

    private static void Reward(int exp)
    {
        Experience experience = Object.FindFirstObjectByType<Experience>();
        if (experience != null && exp > 0) experience.AddXP(exp);
    }
}
