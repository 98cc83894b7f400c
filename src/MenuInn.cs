using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The inn: the innkeeper says what a night costs and asks (MatchPrompt). Yes with enough Kimas
/// pays, refills HP and MP, makes his room the save point and takes the player there behind the
/// loading screen; too few Kimas is said and nothing changes.
/// </summary>
public static class MenuInn
{
    private static bool asking;

    /// <summary>True while the innkeeper's question is up.</summary>
    public static bool Busy { get { return asking && MatchPrompt.Open; } }

    public static void Greet(Innkeeper keeper)
    {
        asking = true;
        MatchPrompt.Ask("Une nuit coute " + keeper.price + " Kimas. Voulez-vous vous reposer ?",
            () => Stay(keeper), () => asking = false);
    }

    private static void Stay(Innkeeper k)
    {
        asking = false;
        // A player downed while the question was up, or an innkeeper gone with his map, rents nothing.
        if (!Globals.alive || k == null) { return; }
        if (Globals.kimas < k.price)
        {
            Dialog.Show("Vous n'avez pas assez de Kimas pour une nuit.");
            return;
        }
        Globals.kimas -= k.price;
        Globals.currentHP = Globals.maxHP;
        Globals.currentMP = Globals.maxMP;
        Globals.g_map_save = Globals.g_map = k.teleportToScene;
        Globals.g_pos_x_save = Globals.g_pos_x = k.coordX;
        Globals.g_pos_y_save = Globals.g_pos_y = k.coordY;
        Globals.g_pos_dir_save = Globals.g_pos_dir = k.coordDir;
        Movement.player_anim_direction = k.coordDir;
        // The save reads where the player stands, so he is put in his room first.
        GameObject player = GameObject.Find("/Player");
        if (player != null) { player.transform.position = new Vector3(k.coordX, k.coordY, 0f); }
        if (NetSync.instance != null) { NetSync.instance.PersistNow(); }
        Loading.open = true;
        SceneManager.LoadScene("Scenes/World/" + k.teleportToScene);
    }
}
