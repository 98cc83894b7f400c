/*
 * Runs the new-character screen. After a short wait, the player moves a cursor over three rows
 * (race and sex, hairstyle, finish), cycles the first two with left and right, and confirms on the
 * third. Update turns key presses into currentSelection, currentRace and currentHairstyle.
 * FixedUpdate turns those numbers into the highlighted row, the active race and sex markers and
 * the preview images. CompleteCreation writes a fresh level-1 character into Globals and sends it
 * to the server. On success it loads the login queue scene; on failure it reopens input. The ready
 * flag gates all input.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections;

public class CharacterCreation : MonoBehaviour
{
    /// <summary>
    /// FixedUpdate keeps exactly one race object active. Each race serves two currentRace values: 1
    /// and 2 both show race_humain, with sex_male for odd values and sex_female for even ones.
    /// </summary>
    public GameObject race_humain;
    public GameObject race_elfe;
    public GameObject race_orque;
    public GameObject race_loup;
    public GameObject race_elfeNoir;
    public GameObject sex_male;
    public GameObject sex_female;
    public GameObject selection_espece;
    public GameObject selection_cheveux;
    public GameObject selection_terminer;
    public GameObject preview_race;
    public GameObject preview_hairstyle;
    /// <summary>
    /// currentSelection is clamped to 1..3. currentRace wraps within 1..10, and odd values are
    /// male. currentHairstyle wraps within 1..58 and is used directly as a folder name.
    /// </summary>
    public int currentSelection = 1;
    public int currentRace = 1;
    public int currentHairstyle = 1;
    /// <summary>
    /// A move sets playSound, and a clamp that undoes the move clears it. At row 3, pressing down
    /// gives 4, which is clamped back to 3 with playSound false, so no sound plays. The flag is not
    /// reset otherwise, so the inner check for a press keeps it from sounding every frame.
    /// </summary>
    public bool playSound;
    /// <summary>
    /// WaitABit sets ready to true. Confirming sets it to false, and only a failed save sets it
    /// true again.
    /// </summary>
    bool ready;

    public Sprite[] preview_race_sprite_array;
    public Sprite preview_race_sprite;

    void Start ()
    {
        StartCoroutine(WaitABit());
    }

    void Update ()
    {
        if (ready)
        {
            // Partie navigation
            if (Keys.DownPressed)
            {
                currentSelection += 1;
                playSound = true;
            }
            if (Keys.UpPressed)
            {
                currentSelection -= 1;
                playSound = true;
            }
            // For example, pressing up on row 1 gives 0, which becomes 1 again silently.
            if (currentSelection > 3) { currentSelection = 3; playSound = false; }
            if (currentSelection < 1) { currentSelection = 1; playSound = false; }
            // On joue le son uniquement lorsque et seulement lorqu'un changement a bien lieu
            if (playSound == true)
            {
                if (Keys.DownPressed || Keys.UpPressed)
                {
                    GetComponent<AudioSource>().Play();
                }
            }


            // Partie selection
            if (currentSelection == 1)
            {
                if (Keys.LeftPressed)
                {
                    currentRace -= 1;
                    // Left on race 1 gives 0, which wraps to 10.
                    if (currentRace < 1) { currentRace = 10; }
                    GetComponent<AudioSource>().Play();
                }
                if (Keys.RightPressed)
                {
                    currentRace += 1;
                    if (currentRace > 10) { currentRace = 1; }
                    GetComponent<AudioSource>().Play();
                }
            }
            if (currentSelection == 2)
            {
                if (Keys.LeftPressed)
                {
                    currentHairstyle -= 1;
                    // Left on hairstyle 1 gives 0, which wraps to 58.
                    if (currentHairstyle < 1) { currentHairstyle = 58; }
                    GetComponent<AudioSource>().Play();
                }
                if (Keys.RightPressed)
                {
                    currentHairstyle += 1;
                    if (currentHairstyle > 58) { currentHairstyle = 1; }
                    GetComponent<AudioSource>().Play();
                }
            }
            if (currentSelection == 3)
            {
                if (Keys.Confirm)
                {
                    // One save at a time: the keys wait for its reply.
                    ready = false;
                    // CompleteCreation decides whether input comes back.
                    StartCoroutine(CompleteCreation());
                }
            }
        }
}

    /// <summary>
    /// This runs at the physics rate, and it reloads both preview sheets on every call, even when
    /// nothing changed.
    /// </summary>
    void FixedUpdate ()
    {
        // Indicateur de selection
        if (currentSelection == 1)
        {
            selection_espece.SetActive(true);
            selection_cheveux.SetActive(false);
            selection_terminer.SetActive(false);
        }
        else if (currentSelection == 2)
        {
            selection_espece.SetActive(false);
            selection_cheveux.SetActive(true);
            selection_terminer.SetActive(false);
        }
        else if (currentSelection == 3)
        {
            selection_espece.SetActive(false);
            selection_cheveux.SetActive(false);
            selection_terminer.SetActive(true);
        }

        // Preview de l'apparence 
        var path = "Charsets/race/";
        // These names must match the ones CompleteCreation writes into Globals.race. For example,
        // currentRace 6 loads Orque-Femme and shows race_orque with sex_female.
        if (currentRace == 1) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Humain-Homme");
            race_humain.SetActive(true);
            race_elfe.SetActive(false);
            race_loup.SetActive(false);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(true);
            sex_female.SetActive(false);
        }
        if (currentRace == 2) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Humain-Femme");
            race_humain.SetActive(true);
            race_elfe.SetActive(false);
            race_loup.SetActive(false);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(false);
            sex_female.SetActive(true);
        }
        if (currentRace == 3) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Elfe-Homme");
            race_humain.SetActive(false);
            race_elfe.SetActive(true);
            race_loup.SetActive(false);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(true);
            sex_female.SetActive(false);
        }
        if (currentRace == 4) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Elfe-Femme");
            race_humain.SetActive(false);
            race_elfe.SetActive(true);
            race_loup.SetActive(false);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(false);
            sex_female.SetActive(true);
        }
        if (currentRace == 5)
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Orque-Homme");
            race_humain.SetActive(false);
            race_elfe.SetActive(false);
            race_loup.SetActive(false);
            race_orque.SetActive(true);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(true);
            sex_female.SetActive(false);
        }
        if (currentRace == 6) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Orque-Femme");
            race_humain.SetActive(false);
            race_elfe.SetActive(false);
            race_loup.SetActive(false);
            race_orque.SetActive(true);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(false);
            sex_female.SetActive(true);
        }
        if (currentRace == 7)
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Loup-Homme");
            race_humain.SetActive(false);
            race_elfe.SetActive(false);
            race_loup.SetActive(true);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(true);
            sex_female.SetActive(false);
        }
        if (currentRace == 8) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "Loup-Femme");
            race_humain.SetActive(false);
            race_elfe.SetActive(false);
            race_loup.SetActive(true);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(false);
            sex_male.SetActive(false);
            sex_female.SetActive(true);
        }
        if (currentRace == 9) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "ElfeNoir-Homme");
            race_humain.SetActive(false);
            race_elfe.SetActive(false);
            race_loup.SetActive(false);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(true);
            sex_male.SetActive(true);
            sex_female.SetActive(false);
        }
        if (currentRace == 10) 
        {
            preview_race_sprite_array = Resources.LoadAll<Sprite>(path + "ElfeNoir-Femme");
            race_humain.SetActive(false);
            race_elfe.SetActive(false);
            race_loup.SetActive(false);
            race_orque.SetActive(false);
            race_elfeNoir.SetActive(true);
            sex_male.SetActive(false);
            sex_female.SetActive(true);
        }
        // Sprite 7 of each sheet is the preview, so every race and hairstyle sheet needs at least
        // eight sprites.
        preview_race.GetComponent<Image>().sprite = preview_race_sprite_array[7];

        // The path has the same form Attack.RefreshSkin loads; hairstyle 12 reads
        // Charsets/hairstyle/12.
        Sprite[] preview_hairstyle_sprite_array = Resources.LoadAll<Sprite>("Charsets/hairstyle/" + currentHairstyle.ToString());
        preview_hairstyle.GetComponent<Image>().sprite = preview_hairstyle_sprite_array[7];
    }

    /// <summary>
    /// Input opens 1.4 s after Start: Loading.close is set after 1 s, and ready is set 0.4 s later.
    /// </summary>
    IEnumerator WaitABit ()
    {
        yield return new WaitForSeconds(1.0f);
        Loading.close = true;
        yield return new WaitForSeconds(0.4f);
        ready = true;
    }

    IEnumerator CompleteCreation()
    {
        // Progression always starts at zero experience, level 1 and zero kimas.
        Globals.exp = 0;
        Globals.level = 1;
        Globals.kimas = 0;

        // choix file
        if (currentRace == 1) { Globals.skin_sex = 1; Globals.race = "Humain-Homme"; }
        else if (currentRace == 2) { Globals.skin_sex = 2; Globals.race = "Humain-Femme"; }
        else if (currentRace == 3) { Globals.skin_sex = 1; Globals.race = "Elfe-Homme"; }
        else if (currentRace == 4) { Globals.skin_sex = 2; Globals.race = "Elfe-Femme"; }
        else if (currentRace == 5) { Globals.skin_sex = 1; Globals.race = "Orque-Homme"; }
        else if (currentRace == 6) { Globals.skin_sex = 2; Globals.race = "Orque-Femme"; }
        else if (currentRace == 7) { Globals.skin_sex = 1; Globals.race = "Loup-Homme"; }
        else if (currentRace == 8) { Globals.skin_sex = 2; Globals.race = "Loup-Femme"; }
        else if (currentRace == 9) { Globals.skin_sex = 1; Globals.race = "ElfeNoir-Homme"; }
        else { Globals.skin_sex = 2; Globals.race = "ElfeNoir-Femme"; }
        // The chain above gives skin_sex 1 for odd currentRace values and 2 for even ones, with
        // the final else catching 10. skin_sex then picks skin_body 27 or 93, which Attack loads
        // as Charsets/body/27 or Charsets/body/93.
        Globals.skin_head = 0;
        Globals.skin_hairstyle = currentHairstyle;

        // choix corps
        if (Globals.skin_sex == 1) { Globals.skin_body = 27; }
        else { Globals.skin_body = 93; }

        // Choix de départ
        Globals.classe = "Guerrier";
        // Every new character starts at this fixed map and position, and the saved location gets
        // the same values. g_pos_dir is not set here, so whatever value Globals already holds is
        // copied and sent.
        Globals.g_map = "Vesparae/Western Noxiromel/Namia/INN_2";
        Globals.g_pos_x = 21.5f;
        Globals.g_pos_y = -17.85f;
        Globals.g_map_save = Globals.g_map;
        Globals.g_pos_x_save = Globals.g_pos_x;
        Globals.g_pos_y_save = Globals.g_pos_y;
        Globals.g_pos_dir_save = Globals.g_pos_dir;

        // HP and MP start full, equal to their level-1 maximums.
        Globals.maxHP = Combat.MaxHp(1, 25);
        Globals.maxMP = Combat.MaxMp(1, 25);
        Globals.currentHP = Globals.maxHP;
        Globals.currentMP = Globals.maxMP;

        // All character fields travel as query parameters of one GET request, with the two
        // positions formatted through Functions.Num. The using block disposes the request once the
        // reply has been handled.
        using (UnityWebRequest www = UnityWebRequest.Get("https://game.example/events/game/classic/saveCharacterData/?data=1&uid=" + Globals.uid + "&exp=" + Globals.exp + "&level=" + Globals.level + "&kimas=" + Globals.kimas + "&g_map=" + Globals.g_map + "&g_pos_x=" + Functions.Num(Globals.g_pos_x) + "&g_pos_y=" + Functions.Num(Globals.g_pos_y) + "&g_pos_dir=" + Globals.g_pos_dir + "&skin_sex=" + Globals.skin_sex + "&skin_head=" + Globals.skin_head + "&skin_hairstyle=" + Globals.skin_hairstyle + "&skin_body=" + Globals.skin_body + "&skin_weapon=" + Globals.skin_weapon + "&race=" + Globals.race + "&classe=" + Globals.classe + "&currentHP=" + Globals.currentHP + "&maxHP=" + Globals.maxHP + "&currentMP=" + Globals.currentMP + "&maxMP=" + Globals.maxMP))
        {
            yield return www.SendWebRequest();
            // On failure the error is logged and ready returns, so the player can confirm again.
            // The Globals values set above stay in place.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                ready = true;
            }
            else
            {
                // On success ready stays false, so no second save can start before the scene
                // changes.
                SceneManager.LoadScene("LoginQueue");
            }
        }
    }
}
