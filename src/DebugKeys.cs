using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Debug keys, only while Globals.debug is set: F5 raises the attack bonus
/// by 1, F6 by 15, and F8 gives experience and kimas.
/// </summary>
public class DebugKeys : MonoBehaviour
{
    private const int Exp = 50;
    private const int Kimas = 10;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        GameObject go = new GameObject("DebugKeys");
        go.AddComponent<DebugKeys>();
        DontDestroyOnLoad(go);
    }

    private void Update()
    {
        // Every key is ignored unless debug is on.
        if (!Globals.debug)
        {
            return;
        }
        Attack();
        Reward();
    }

    private static void Attack()
    {
        // The bonus only grows; nothing here resets it.
        if (Keys.Pressed(Key.F5)) { Combat.DebugAtkBonus += 1; }
        if (Keys.Pressed(Key.F6)) { Combat.DebugAtkBonus += 15; }
    }

    // F8: experience for the scene's Experience, plus kimas, saved at once.
    private static void Reward()
    {
        if (!Keys.Pressed(Key.F8))
        {
            return;
        }
        // This searches the whole scene on each F8 press; the XP is lost if no Experience exists,
        // but the kimas are still given.
        Experience experience = FindFirstObjectByType<Experience>();
        if (experience != null)
        {
            experience.AddXP(Exp);
        }
        else
        {
            Debug.LogWarning("[DebugKeys] F8: no Experience in the scene.");
        }
        Globals.kimas += Kimas;
        Chat.Add("+" + Kimas + " Kimas");
        if (NetSync.instance != null)
        {
            // Without a NetSync instance the kimas only live in Globals until some later save.
            NetSync.instance.PersistNow();       // debug rewards survive exit too, like everything else
        }
    }
}
