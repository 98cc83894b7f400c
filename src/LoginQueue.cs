/*
 * Fetches the character for the session id that Launch left in Globals.uid, then routes the
 * player. An empty id or a failed request quits the application. A reply whose fifth field is
 * empty leads to character creation. Otherwise the fields are copied into Globals and the saved
 * map's scene is loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class LoginQueue : MonoBehaviour
{
    void Start()
    {
        if (Globals.uid != "") {
            StartCoroutine(GetPlayerInfos());
        }
        else {
            Debug.Log("kick");
            Application.Quit();
        }
    }
    
    System.Collections.IEnumerator GetPlayerInfos()
    {
        // Opening the loading screen shuts the input gate and covers the request; the map scene's
        // arrival, which has /Player, then triggers the close.
        Loading.open = true;
        yield return new WaitForSeconds(0.4f);
        using (UnityWebRequest www = UnityWebRequest.Get("https://www.game-portal.example/events/game/classic/getCharacterData/?uid=" + Globals.uid))
        {
            // Request and wait for the desired page.
            yield return www.SendWebRequest();

            // Without the character there is nothing to load, so the application quits as it does
            // without a session.
            if (www.result != UnityWebRequest.Result.Success) {
                Debug.Log(www.error);
                Application.Quit();
            }
            else {
                string response = www.downloadHandler.text;
                // The reply is one string of fields joined by this separator. Each field's
                // position in the array fixes its meaning: 0 is the nickname, 4 the map, 5 and 6
                // the position, and 7 the facing.
                var results = response.Split("╨╚");
                // An empty map field means the account has no character yet.
                if ( results[4] == "" ) {
                    SceneManager.LoadScene("Scenes/CharacterCreation");
                } else {
                    Globals.nickname = results[0];
                    // int.Parse throws on a field that is not a plain integer, which ends the
                    // coroutine before any scene loads.
                    Globals.exp = int.Parse(results[1]);
                    Globals.level = int.Parse(results[2]);
                    Globals.kimas = int.Parse(results[3]);
                    Globals.g_map = results[4];
                    Globals.g_pos_x = Functions.ParseNum(results[5]);
                    Globals.g_pos_y = Functions.ParseNum(results[6]);
                    Globals.g_pos_dir = results[7];
                    Globals.skin_sex = int.Parse(results[8]);
                    Globals.skin_head = int.Parse(results[9]);
                    Globals.skin_hairstyle = int.Parse(results[10]);
                    Globals.skin_body = int.Parse(results[11]);
                    Globals.skin_weapon = int.Parse(results[12]);
                    Globals.race = results[13];
                    Globals.classe = results[14];
                    Globals.currentHP = int.Parse(results[15]);
                    Globals.maxHP = int.Parse(results[16]);
                    Globals.currentMP = int.Parse(results[17]);
                    Globals.maxMP = int.Parse(results[18]);
                    // The PvP switch as it was saved, when the reply carries it after the 19 fields.
                    Pvp.Restore(results.Length > 19 && results[19] == "1");
                    // The saved facing is handed to Movement so the player faces the same way when
                    // the map appears.
                    Movement.player_anim_direction = Globals.g_pos_dir;
                    yield return new WaitForSeconds(0.2f);
                    // The map field names a scene under Scenes/World; for example, "Town" loads
                    // "Scenes/World/Town".
                    SceneManager.LoadScene("Scenes/World/" + Globals.g_map);
                }
            }
        }
    }
}
