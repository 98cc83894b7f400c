using UnityEngine;

/// <summary>
/// Experience and levels, one per world map. Globals.exp counts toward the next level only: a
/// level-up takes requiredExp off it, and the next level asks for more.
/// </summary>
public class Experience : MonoBehaviour
{
    // Experience a level asks for, per level: level 1 needs 100, level 3 needs 300.
    public const int ExpPerLevel = 100;

    public static int Required(int level) { return ExpPerLevel * Mathf.Max(1, level); }

    void Start()
    {
        // The saved character carries no requiredExp; it follows from the level.
        Globals.requiredExp = Required(Globals.level);
    }

    public void AddXP(int amount)
    {
        Globals.exp += amount;
        Globals.requiredExp = Required(Globals.level);
        // A big gain can pass more than one level at once.
        while (Globals.exp >= Globals.requiredExp)
        {
            Globals.exp -= Globals.requiredExp;
            Globals.level++;
            Globals.requiredExp = Required(Globals.level);
            Globals.maxHP = Combat.MyMaxHp();
            Globals.maxMP = Combat.MyMaxMp();
            Chat.Add("Niveau " + Globals.level + " !");
        }
        if (NetSync.instance != null) NetSync.instance.PersistNow();
    }
}
