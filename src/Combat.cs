using UnityEngine;

/// <summary>
/// Combat formulas: attack and defense from level, stats and gear;
/// damage = attack^2 / (attack + defense) with up to 12% variance either way;
/// a luck-based chance to crit for double damage; max HP and MP.
/// </summary>
public static class Combat
{
    public const int BaseAttack = 21;
    public const int AttackPerLevel = 2;
    public const int DefensePerLevel = 2;
    // The stat value at which a stat adds nothing to max HP or MP.
    public const int StatBase = 25;
    public const int BaseHp = 41;
    public const int HpPerLevel = 7;
    public const float VitHpPerPoint = 2f;
    public const int BaseMp = 35;
    public const int MpPerLevel = 3;
    public const float MagMpPerPoint = 2f;
    public const float AtkPointValue = 0.2f;
    public const float DefPointValue = 0.4f;
    public const int VariancePercent = 12;
    public const float CritPerPoint = 0.1f;
    public const float CritMultiplier = 2f;
    public const float CritChanceMax = 50f;
    // Damage never drops below this.
    public const int MinDamage = 1;
    // Debug bonus added to the player's attack stat in MyAttack() only.
    public static int DebugAtkBonus;

    /// <summary>
    /// Max HP is at least 1. Example: level 10, vit 30 gives 41 + 70 + 10 = 121.
    /// </summary>
    public static int MaxHp(int level, int vit = StatBase) { return Mathf.Max(1, BaseHp + level * HpPerLevel + Mathf.RoundToInt((vit - StatBase) * VitHpPerPoint)); }
    /// <summary>
    /// Max MP has no floor and can go negative at very low mag and level.
    /// </summary>
    public static int MaxMp(int level, int mag = StatBase) { return BaseMp + level * MpPerLevel + Mathf.RoundToInt((mag - StatBase) * MagMpPerPoint); }

    // Crit chance in percent: 0.1 per point of luck above the target's
    // defense, between 0 and CritChanceMax.
    public static float CritChance(int level, int luck, int targetDefense)
    {
        // Level is unused. Example: luck 120 against defense 20 gives (100) * 0.1 = 10%.
        return Mathf.Clamp((luck - targetDefense) * CritPerPoint, 0f, CritChanceMax);
    }

    public static float PvpDefenseFactor = 1f;

    public static int LastDamage;                               // last outgoing hit - 0 before the first one
    public static bool LastWasCrit;

    /// <summary>
    /// My own outgoing damage against a target with the given defense,
    /// including the crit roll.
    /// </summary>
    public static int MyDamageTo(int targetDefense, out bool crit)
    {
        int final = Damage(MyAttack(), targetDefense);
        // The crit roll uses the target's defense against luck, separate from the defense used in
        // the damage formula.
        crit = Random.value * 100f < CritChance(Globals.level, MyLuck(), targetDefense);
        if (crit)
        {
            // The crit doubles the result after variance, and the variance floor, so a 1-damage
            // hit crits to 2.
            final = Mathf.RoundToInt(final * CritMultiplier);
        }
        LastDamage = final;
        LastWasCrit = crit;
        return final;
    }

    public static int PlayerAttack(
      int level,
      int statAtk,       // the player's own attack stat
      int gearAtk)       // the equipped gear's attack bonus
    {
        // Example: level 5, stat 30, gear 10 gives 21 + 10 + round(8) = 39.
        return BaseAttack + level * AttackPerLevel + Mathf.RoundToInt((statAtk + gearAtk) * AtkPointValue);
    }

    /// <summary>
    /// Level * 2 + (defense stat + gear defense) * 0.4.
    /// </summary>
    public static int PlayerDefense(int level, int statDef, int gearDef)
    {
        // Unlike attack there is no base term, so a level 0 player with no points has defense 0.
        return level * DefensePerLevel + Mathf.RoundToInt((statDef + gearDef) * DefPointValue);
    }

    /// <summary>damage = (attack^2 / (attack + defense)) * (variance between -12% and +12%)</summary>
    public static int Damage(int attack, int defense)
    {
        // Attack below 1 and negative defense are clamped so the formula
        // never divides by zero.
        if (attack < 1) attack = 1;
        if (defense < 0) defense = 0;

        // Example: attack 40, defense 10 gives round(1600 / 50) = 32; variance is round(3.84) = 4,
        // so the hit is 28..36.
        float baseDamage = Mathf.RoundToInt((float)(attack * attack) / (attack + defense));
        // Variance is at least 1, so even a base of 1 can roll 0..2, and MinDamage lifts the 0 to
        // 1.
        int variance = Mathf.Max(1, Mathf.RoundToInt(baseDamage * VariancePercent / 100f));
        return Mathf.Max(MinDamage, (int)baseDamage + Random.Range(-variance, variance + 1));
    }

    /// <summary>
    /// DebugAtkBonus goes into the stat before scaling, so each point adds only 0.2 attack,
    /// rounded.
    /// </summary>
    public static int MyAttack() { return Combat.PlayerAttack(Globals.level, Globals.stat_atk + Combat.DebugAtkBonus, Globals.gear_atk); }
    public static int MyDefense() { return Combat.PlayerDefense(Globals.level, Globals.stat_def, Globals.gear_def); }
    public static int MyMaxHp()     { return Combat.MaxHp(Globals.level, Globals.stat_vit + Globals.gear_vit); }
    public static int MyMaxMp()     { return Combat.MaxMp(Globals.level, Globals.stat_mag + Globals.gear_mag); }
    public static int MyLuck() { return Globals.stat_luck + Globals.gear_luck; }
}
