using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The title menu Escape opens in a world map: Objets and Equipements. It builds both panels,
/// shows the one chosen, feeds it the keys and ticks it every frame; Escape or X backs out of a
/// panel, then closes the menu. Made once and kept across scenes, like the dialog box. With the
/// menu shut it uses the item bound to a key pressed in the world, and it runs the requests of
/// Inventory and Gear.
/// </summary>
// After Dialog and Chat (0) and MenuShop (480), so an Escape they used is already eaten here.
[DefaultExecutionOrder(490)]
public class MainMenu : MonoBehaviour
{
    private const float RefW = 640f, RefH = 480f;
    private const int SortingOrder = 450;
    private const float BoxW = 240f, BoxH = 100f;
    private const float EntryX = 70f, EntryY = 16f, EntryPitch = 34f, EntryH = 30f;
    private const float HandW = 32f, HandH = 22f, HandGap = 38f, HandDrop = 2f;
    private static readonly string[] Entries = { "Objets", "Equipements" };

    public static bool Open { get; private set; }
    private static MainMenu instance;
    private static readonly Queue<IEnumerator> requests = new Queue<IEnumerator>();

    private readonly MenuItems items = new MenuItems();
    private readonly MenuEquipment equipment = new MenuEquipment();
    private RectTransform box;
    private RectTransform hand;
    private int entry;
    // Whether the loaded scene is a world map, decided once the scene has arrived.
    private bool inWorld;
    private bool arrived;
    private bool sending;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        Open = false;
        GameObject go = new GameObject("MainMenu");
        instance = go.AddComponent<MainMenu>();
        DontDestroyOnLoad(go);
        SceneManager.sceneLoaded += (scene, mode) => { if (instance != null) { instance.arrived = true; } };
    }

    /// <summary>
    /// Runs the requests of Inventory and Gear one after another, so each reply tells of every
    /// change sent before it. Requests made before the menu exists wait for it.
    /// </summary>
    public static void Run(IEnumerator request)
    {
        requests.Enqueue(request);
        if (instance != null && !instance.sending) { instance.StartCoroutine(instance.Send()); }
    }

    private IEnumerator Send()
    {
        sending = true;
        while (requests.Count > 0) { yield return StartCoroutine(requests.Dequeue()); }
        sending = false;
    }

    private void Awake()
    {
        Canvas c = gameObject.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        // Under the dialog box (460), so a line said while the menu is up is read over it.
        c.sortingOrder = SortingOrder;
        CanvasScaler s = gameObject.AddComponent<CanvasScaler>();
        s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(RefW, RefH);
        s.matchWidthOrHeight = 1f;

        GameObject go = new GameObject("Menu", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        box = go.GetComponent<RectTransform>();
        box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
        box.pivot = new Vector2(0.5f, 0.5f);
        box.sizeDelta = new Vector2(BoxW, BoxH);
        Image bg = go.AddComponent<Image>();
        bg.raycastTarget = false;
        Sprite sp = Resources.Load<Sprite>("UI/barredialogue");
        if (sp != null) { sp.texture.filterMode = FilterMode.Point; bg.sprite = sp; }
        else { bg.color = new Color(0f, 0.2f, 0.6f, 0.9f); }

        for (int i = 0; i < Entries.Length; i++) { Text(EntryX, EntryY + i * EntryPitch).text = Entries[i]; }
        hand = MenuHand.Build(box, HandW, HandH);

        items.Build(this);
        equipment.Build(this);
        go.SetActive(false);
    }

    private TextMeshProUGUI Text(float x, float y)
    {
        GameObject go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(box, false);
        RectTransform t = go.GetComponent<RectTransform>();
        t.anchorMin = t.anchorMax = new Vector2(0f, 1f);
        t.pivot = new Vector2(0f, 1f);
        t.sizeDelta = new Vector2(BoxW - x, EntryH);
        t.anchoredPosition = new Vector2(x, -y);
        TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
        UiText.Apply(tmp);
        tmp.color = Color.white;
        tmp.alignment = TextAlignmentOptions.Left;
        tmp.raycastTarget = false;
        tmp.richText = false;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        return tmp;
    }

    public static void Close()
    {
        if (instance == null || !Open) { return; }
        Open = false;
        instance.items.Show(false);
        instance.equipment.Show(false);
        instance.box.gameObject.SetActive(false);
    }

    private void Show()
    {
        Open = true;
        entry = 0;
        box.gameObject.SetActive(true);
        PlaceHand();
        Sfx.Play(gameObject, "select", 1f);
    }

    private void Update()
    {
        if (arrived)
        {
            // Only a world map holds the player. Arriving in one fetches the bag and the gear, so
            // the bar's keys and the gear stats hold before the menu is first opened.
            arrived = false;
            Close();
            inWorld = FindFirstObjectByType<Movement>() != null;
            if (inWorld) { Inventory.Refresh(); Gear.Refresh(); }
        }
        if (!inWorld) { return; }
        if (!Open) { Idle(); return; }

        // The panel ticks first: its typed prompts read this frame's keys before Choose moves on.
        if (items.Open) { items.Tick(); }
        if (equipment.Open) { equipment.Tick(); }
        bool back = Keys.Pressed(Key.X) || (Keys.Pressed(Key.Escape) && !Escape.Eaten);
        if (back) { Escape.Eat(); }

        if (items.Open)
        {
            if (Keys.UpPressed) { items.Move(-1); }
            else if (Keys.DownPressed) { items.Move(1); }
            else if (Keys.LeftPressed) { items.MoveSide(-1); }
            else if (Keys.RightPressed) { items.MoveSide(1); }
            else if (Keys.Confirm) { items.Choose(); }
            else if (back && !items.Back()) { Title(); }
        }
        else if (equipment.Open)
        {
            if (Keys.UpPressed) { equipment.Move(-1); }
            else if (Keys.DownPressed) { equipment.Move(1); }
            else if (Keys.Confirm) { equipment.Choose(); }
            else if (back && !equipment.Back()) { Title(); }
        }
        else if (Keys.UpPressed || Keys.DownPressed)
        {
            entry = (entry + (Keys.UpPressed ? -1 : 1) + Entries.Length) % Entries.Length;
            Sfx.Play(gameObject, "cursor", 1f);
            PlaceHand();
        }
        else if (Keys.Confirm)
        {
            box.gameObject.SetActive(false);
            if (entry == 0) { items.Show(true); }
            else { equipment.Show(true); }
            Sfx.Play(gameObject, "select", 1f);
        }
        else if (back)
        {
            Close();
            Sfx.Play(gameObject, "cancel", 1f);
        }
    }

    /// <summary>A panel backed out of: the title menu again.</summary>
    private void Title()
    {
        items.Show(false);
        equipment.Show(false);
        box.gameObject.SetActive(true);
        PlaceHand();
        Sfx.Play(gameObject, "cancel", 1f);
    }

    /// <summary>The menu shut: Escape opens it, a bound key uses its item, unless another window has the keys.</summary>
    private void Idle()
    {
        bool free = !Globals.preventEverything && !Chat.Typing && !Music.Active && !Dialog.Open && !Dialog.JustClosed
            && !MenuShop.Open && !MenuInn.Busy && !MatchPrompt.Open;
        if (!free) { return; }
        if (Keys.Pressed(Key.Escape) && !Escape.Eaten && Globals.canOpenMenu)
        {
            Escape.Eat();
            Show();
            return;
        }
        string key = Keys.PressedBindable();
        if (key != "" && Globals.canUseItem && Globals.alive) { Inventory.UseKey(key); }
    }

    private void PlaceHand()
    {
        hand.anchoredPosition = new Vector2(EntryX - HandGap, -(EntryY + entry * EntryPitch + (EntryH - HandH) / 2f + HandDrop));
    }
}
