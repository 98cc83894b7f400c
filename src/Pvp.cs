using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The PvP switch.
///
/// <list type="bullet">
///   <item>Toggled with a key, and only inside a safe zone.</item>
///   <item>Refused while PvP is <see cref="Forced"/>.</item>
///   <item>Plays one sound for "OK" and one for "No".</item>
///   <item>Shown on the HUD's <c>pvp_ico</c> and <c>pvp_ico_txt</c> images.</item>
/// </list>
/// </summary>
public class Pvp : MonoBehaviour
{
    public static bool On;
    public static bool Forced;
    const string IconName = "pvp_ico";
    const string TextName = "pvp_ico_txt";

    static Sprite onIcon, offIcon, onText, offText;
    static bool loaded;
    UnityEngine.UI.Image icon, text;
    /// <summary>
    /// Forced overrides the player's own choice for every check without changing On.
    /// </summary>
    public static bool Active => Forced || On;

    /// <summary>
    /// From the saved character - applied once, before any of the player's own choices.
    /// </summary>
    static bool restored;
    /// <summary>
    /// Ensures the missing-icon warning is logged once per session.
    /// </summary>
    static bool moaned;
    public static void Restore(bool was)
    {
        // Only the first restore is applied. Later calls cannot overwrite a choice the player made
        // after loading.
        if (restored) return;
        restored = true;
        On = was;
    }

    /// <summary>
    /// Created once after the first scene loads and kept across every level.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Bootstrap()
    {
        var holder = new GameObject("Pvp");
        holder.AddComponent<Pvp>();
        DontDestroyOnLoad(holder);
    }

    /// <summary>
    /// PvP hits only land outside safe zones.
    /// </summary>
    public static bool CanFightHere =>
        MapConfig.Current != null && !MapConfig.Current.safeZone;

    /// <summary>
    /// The verdict both ends of a hit need, kept in ONE place so the server's
    /// swing check and the client's check cannot disagree: both switches on,
    /// outside a safe zone, and alive.
    /// </summary>
    public static bool CanHit(bool theirPvp) => Active && theirPvp && CanFightHere && Globals.alive;

    void Update()
    {
        // Draw runs every frame, so the HUD follows Forced and On even when they are changed from
        // elsewhere.
        if (Keys.Pressed(Key.NumpadPlus)) Toggle();
        Draw();
    }

    /// <summary>
    /// Does nothing while another window has the keyboard. Refused, with the error
    /// sound, while forced or outside a safe zone.
    /// </summary>
    void Toggle()
    {
        // An overlay holding the keyboard makes the key a silent no-op, with no error sound.
        if (Chat.Typing || Dialog.Open || MainMenu.Open || Music.Active) return;

        // Toggling is allowed only inside a safe zone, where hits cannot land. Outside one the
        // switch stays as it was.
        bool safe = MapConfig.Current != null && MapConfig.Current.safeZone;

        if (Forced)
        {
            Sfx.Play(gameObject, "error");
            return;
        }

        if (!safe)
        {
            Sfx.Play(gameObject, "error");
            return;
        }

        On = !On;
        Sfx.Play(gameObject, "select");
    }

    /// <summary>
    /// Finds <c>pvp_ico</c> / <c>pvp_ico_txt</c> in the scene and gives them the on or
    /// off slice from <c>Resources/UI/vie</c>.
    /// </summary>
    void Draw()
    {
        if (!loaded)
        {
            // The flag is set before loading, so a missing slice is not retried every frame.
            loaded = true;
            // Find the slices BY NAME, never by index.
            foreach (var s in Resources.LoadAll<Sprite>("UI/vie"))
            {
                if (s.name == "pvp_on") onIcon = s;
                else if (s.name == "pvp_off") offIcon = s;
                else if (s.name == "pvp_on_txt") onText = s;
                else if (s.name == "pvp_off_txt") offText = s;
            }
            if (onIcon == null || offIcon == null)
                Debug.LogWarning("[Pvp] pvp_on / pvp_off not found in Resources/UI/vie - the icon will not change. Slices are found by NAME.");
        }

        // Lookups repeat until found, since the HUD may appear after this object starts.
        // GameObject.Find only sees active objects.
        if (icon == null)
        {
            var found = GameObject.Find(IconName);
            if (found != null) icon = found.GetComponent<UnityEngine.UI.Image>();
        }

        if (text == null)
        {
            var found = GameObject.Find(TextName);
            if (found != null) text = found.GetComponent<UnityEngine.UI.Image>();
        }

        if (icon == null && Active && !moaned)
        {
            moaned = true;
            Debug.LogWarning("[Pvp] switched on, but no active object called pvp_ico with an Image on it - the HUD will not change. It has to be somewhere inside the map's UI and enabled.");
        }

        // Only onIcon is checked here. If offIcon is null, an inactive state assigns a null
        // sprite.
        if (icon != null && onIcon != null)
        {
            icon.sprite = Active ? onIcon : offIcon;
        }

        if (text != null && onText != null)
        {
            text.sprite = Active ? onText : offText;
        }
    }
}
