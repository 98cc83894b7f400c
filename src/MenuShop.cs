/*
 * Runs the shop screen: a persistent overlay canvas that is built once at load and shown when a
 * merchant has been queued through OpenAfterDialog and the dialog has closed. Show resets the
 * cursor state, stops player movement, hides the HUD, slides the camera, loads the player figure
 * and starts a web request for the merchant's stock, whose reply fills stockItems and stockEquips.
 * Update drives a small state machine over Where: Move and Typing change the cursor or the typed
 * count, Choose, Picked and QuantityChosen move it forward, Back steps it back, and Confirmed
 * calls DoBuy or DoSell. Every helper shares one row numbering: on the buy tab the stocked goods
 * come first and the gear follows, and on the sell tab the rows are the bag's non-key items in bag
 * order. Redraw rebuilds every label from this state after each change, and also when the
 * Inventory or Gear version moves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.InputSystem;
using TMPro;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The shop window, drawn over the "shopmenu" sheet. The hole in it is
/// filled with the player's own figure. The framed counters below it show
/// what you are carrying and what the chosen row is worth.
///
///   Tabs      Left/Right move between Acheter and Vendre, Enter opens it
///   Goods     Enter picks one; buying goods, or selling more than one,
///             asks how many
///   Question  "Acheter combien de fois ?" then "Vous allez acheter...
///             proceder ?" with Oui / Non, Escape steps back
///
/// Gear is the exception: no count is asked, and the footer shows what
/// equipping it would do to your numbers.
/// </summary>
[DefaultExecutionOrder(480)]
public class MenuShop : MonoBehaviour
{
    /// <summary>
    /// Reference size in pixels. Every layout constant below is measured from the panel's top-left
    /// with y growing downward, and is negated when it is set as an anchoredPosition.
    /// </summary>
    const float RefW = 640f, RefH = 480f;
    const int SortingOrder = 460;
    const float TabY = 1f, TabH = 62f;
    const float HoleX = 0f, HoleY = 64f, HoleW = 230f, HoleH = 213f;
    /// <summary>
    /// The figure is centred in a PreviewW by PreviewH box at the hole's top-left and lifted by
    /// PreviewRaise, so its centre sits at (27, 89.5) below the top.
    /// </summary>
    const float PreviewX = 0f, PreviewY = 64f, PreviewW = 54f, PreviewH = 63f, PreviewRaise = 6f;
    const float PurseY = 278f, PurseH = 62f, PriceY = 341f, PriceH = 62f;
    const float ListX = 231f, ListY = 1f, ListW = 408f, ListH = 402f;
    const float FootX = 1f, FootY = 404f, FootW = 638f, FootH = 75f;
    const float TabHandGap = 34f;

    /// <summary>
    /// Tab indexes, in the same order as TabX and TabNames.
    /// </summary>
    const int Buy = 0, Sell = 1;

    static readonly float[] TabX = { 46f, 152f };
    static readonly string[] TabNames = { "Acheter", "Vendre" };

    /// <summary>
    /// Fifteen rows 25 px apart after a 10 px pad reach y = 386, which fits the 402 px list.
    /// </summary>
    const float RowPitch = 25f;
    const int VisibleRows = 15;
    const float ListPad = 10f;
    const float RowHandX = 238f;
    const float IconSize = 24f;
    const float IconX = 272f;
    const float RowNameX = 306f;
    const float PriceRight = 625f;
    const float PriceColW = 110f;
    const float SlideSeconds = 0.25f;

    const float QuestionY = 412f, QuestionH = 28f;
    const float AnswerY = 444f, AnswerH = 28f;
    const float AnswerHandGap = 38f;
    static readonly float[] AnswerX = { 55f, 205f };

    const float Pad = 16f;
    const float HandW = 32f, HandH = 22f, HandDrop = 2f;

    const float NoLimit = 32767f;

    /// <summary>
    /// Grey used for icon, name and price of rows that Refused turns down.
    /// </summary>
    static readonly Color LockedColour = new Color(112f / 255f, 112f / 255f, 112f / 255f);

    enum Where { Tabs, List, Quantity, Confirm }

    /// <summary>
    /// Static, so other code can test it without the instance. Show sets it and Close clears it.
    /// </summary>
    public static bool Open { get; private set; }
    static MenuShop instance;
    /// <summary>
    /// Set by OpenAfterDialog and consumed by Update once Dialog.Open is false.
    /// </summary>
    static ShopKeeper pending;

    Where where;
    int tab;
    /// <summary>
    /// row is an absolute index into Rows and top is the first visible row. Move keeps row - top
    /// within 0..VisibleRows-1.
    /// </summary>
    int row, top;
    /// <summary>
    /// Typing caps this at two digits, so a typed count is at most 99.
    /// </summary>
    string typed = "";
    /// <summary>
    /// 0 is Oui and 1 is Non.
    /// </summary>
    int answer;

    ShopKeeper keeper;
    List<ItemSlot> stockItems = new List<ItemSlot>();
    List<GearPiece> stockEquips = new List<GearPiece>();
    /// <summary>
    /// Stays false until a successful reply arrives. Redraw does not draw buy rows before that.
    /// </summary>
    bool stockLoaded;
    string stockError = "";

    RectTransform panel;
    RectTransform hand;
    RectTransform tabMark;
    TextMeshProUGUI purse;
    TextMeshProUGUI priceLine;
    TextMeshProUGUI footer;
    TextMeshProUGUI question;
    TextMeshProUGUI entry;
    TextMeshProUGUI statLine;
    TextMeshProUGUI[] tabLabels = new TextMeshProUGUI[2];
    TextMeshProUGUI[] answers = new TextMeshProUGUI[2];
    Image[] preview = new Image[5];
    TextMeshProUGUI[] rowNames = new TextMeshProUGUI[VisibleRows];
    TextMeshProUGUI[] rowPrices = new TextMeshProUGUI[VisibleRows];
    Image[] rowIcons = new Image[VisibleRows];
    /// <summary>
    /// -1 matches no version, so the first Update after Show always redraws.
    /// </summary>
    int seenVersion = -1;
    int seenGear = -1;

    /// <summary>
    /// Static and shared, so a new slide can kill the one still running.
    /// </summary>
    static Tweener slide;
    /// <summary>
    /// The canvas hidden by HudVisible(false), remembered so HudVisible(true) can turn the same
    /// canvas back on.
    /// </summary>
    static Canvas hud;

    [RuntimeInitializeOnLoadMethod]
    static void Bootstrap()
    {
        // Guards against a second shop object. DontDestroyOnLoad keeps the single one across scene
        // loads.
        if (instance != null) return;
        GameObject go = new GameObject("ShopMenu");
        instance     = go.AddComponent<MenuShop>();
        DontDestroyOnLoad(go);
    }

    /// <summary>
    /// The page opens once the dialog has closed rather than talking over it.
    /// </summary>
    public static void OpenAfterDialog(ShopKeeper k) { pending = k; }

    // ---------- build ----------

    void Awake()
    {
        // Its own overlay canvas. Sort order 460 draws it over overlay canvases with a lower
        // order.
        Canvas cv = gameObject.AddComponent<Canvas>();
        cv.renderMode   = RenderMode.ScreenSpaceOverlay;
        cv.sortingOrder = SortingOrder;

        CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode         = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(RefW, RefH);
        // A match of 1 scales by height only. On a 1080 px tall screen the factor is 2.25, so the
        // 640x480 panel covers 1440x1080 at the centre.
        scaler.matchWidthOrHeight  = 1f;

        Build();
        // Built hidden; Show activates it.
        panel.gameObject.SetActive(false);
    }

    void Build()
    {
        GameObject root = new GameObject("Shop", typeof(RectTransform));
        root.transform.SetParent(transform, false);
        panel = root.GetComponent<RectTransform>();
        // The panel is centred on screen. Every child is anchored to its top-left corner.
        panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
        panel.pivot     = new Vector2(0.5f, 0.5f);
        panel.sizeDelta = new Vector2(RefW, RefH);

        // The frame first, with the empty hole in it.
        Image bg  = root.AddComponent<Image>();
        bg.raycastTarget = false;
        Sprite bgSp = Resources.Load<Sprite>("UI/shopmenu");
        if (bgSp != null)
        {
            // Point filtering keeps the pixel art sharp when the scaler enlarges it.
            bgSp.texture.filterMode = FilterMode.Point;
            bg.sprite = bgSp;
        }
        else
        {
            // So a missing file is hard to miss rather than an invisible window.
            Debug.LogWarning("[MenuShop] no sprite at Resources/UI/shopmenu");
            bg.color = new Color(0f, 0.2f, 0.6f, 0.9f);
        }

        for (int i = 0; i < TabNames.Length; i++)
        {
            tabLabels[i] = Text(TabX[i], TabY, 120f, TabH, TextAlignmentOptions.Left);
            tabLabels[i].text = TabNames[i];
        }

        purse     = Text(Pad, PurseY, 198f, PurseH, TextAlignmentOptions.Left);
        priceLine = Text(Pad, PriceY, 198f, PriceH, TextAlignmentOptions.Left);

        footer   = Text(FootX + Pad, FootY, FootW - 2f * Pad, FootH,
                        TextAlignmentOptions.Left);
        question = Text(FootX + Pad, QuestionY, FootW - 2f * Pad, QuestionH,
                        TextAlignmentOptions.Left);
        // entry, statLine and the two answers share the AnswerY line. DrawFooter blanks whichever
        // ones the current state does not use.
        entry    = Text(FootX + Pad, AnswerY, 200f, AnswerH, TextAlignmentOptions.Left);
        statLine = Text(FootX + Pad, AnswerY, FootW - 2f * Pad, AnswerH,
                        TextAlignmentOptions.Left);
        // Only this label takes rich text, because GearDelta writes colour tags. All other labels
        // draw item names literally.
        statLine.richText = true;
        answers[0] = Text(AnswerX[0], AnswerY, 120f, AnswerH, TextAlignmentOptions.Left);
        answers[1] = Text(AnswerX[1], AnswerY, 120f, AnswerH, TextAlignmentOptions.Left);

        for (int i = 0; i < VisibleRows; i++)
        {
            // Row i sits at y = 11 + 25i, so row 0 is at 11 and row 14 is at 361.
            float y = ListY + ListPad + i * RowPitch;
            rowIcons[i] = Icon(IconX, y + 0.5f);
            rowNames[i] = Text(RowNameX, y, 209f, RowPitch, TextAlignmentOptions.Left);
            // Right-aligned in a 110 px column that starts at 515 and ends at PriceRight.
            rowPrices[i] = Text(PriceRight - PriceColW, y, PriceColW, RowPitch,
                                TextAlignmentOptions.Right);
        }

        BuildPreview();

        // The two pointers are created after every label, so they draw above the text. The row
        // hand is created last and draws above the tab mark.
        tabMark = MenuHand.Build(panel, HandW, HandH);
        hand    = MenuHand.Build(panel, HandW, HandH);
    }

    /// <summary>
    /// The figure in the empty hole. Its layers are filled in each time the
    /// menu opens (LoadPreview).
    /// </summary>
    void BuildPreview()
    {
        for (int i = 0; i < preview.Length; i++)
        {
            GameObject go = new GameObject("Preview" + i, typeof(RectTransform));
            go.transform.SetParent(panel, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Centre of the box with the raise applied: x = 0 + 27 = 27 and y = -(64 + 31.5 - 6) =
            // -89.5.
            rt.anchoredPosition = new Vector2(PreviewX + PreviewW * 0.5f,
                                              -(PreviewY + PreviewH * 0.5f - PreviewRaise));

            preview[i] = go.AddComponent<Image>();
            preview[i].raycastTarget = false;
            // Disabled until PreviewLayer gives it a sprite. The layers are siblings in slot
            // order, so the hat draws over hair, body and race.
            preview[i].enabled = false;
        }
    }

    void LoadPreview()
    {
        // Frame index for facing down, frame 1. The weapon layer takes its own index from
        // Charset.WeaponWalk.
        int idle = Charset.Part("down", 1);
        PreviewLayer(0, "Charsets/race/" + Globals.race,              idle);
        PreviewLayer(1, "Charsets/body/" + Globals.skin_body,         idle);
        PreviewLayer(2, "Charsets/hairstyle/" + Globals.skin_hairstyle, idle);
        PreviewLayer(3, "Charsets/weapon/" + Globals.skin_weapon,     Charset.WeaponWalk("down", 1));
        PreviewLayer(4, "Charsets/hat/" + Globals.skin_head,          idle);
    }

    void PreviewLayer(int slot, string sheet, int index)
    {
        Sprite[] frames = Resources.LoadAll<Sprite>(sheet);
        // A missing sheet gives an empty array, so the bounds check also hides the layer in that
        // case.
        if (frames == null || index < 0 || index >= frames.Length)
        {
            preview[slot].enabled = false;
            return;
        }

        Sprite sp = frames[index];
        sp.texture.filterMode = FilterMode.Point;
        preview[slot].sprite  = sp;
        preview[slot].enabled = true;

        // Sized per sprite, so sheets with different frame sizes keep their proportions.
        preview[slot].rectTransform.sizeDelta = CharsetSize(sp);
    }

    public static Vector2 CharsetSize(Sprite sp)
    {
        // One world unit becomes HandW (32) panel pixels. A 48x64 frame at 16 pixels per unit
        // gives scale 2 and a 96x128 rect.
        float scale = HandW / sp.pixelsPerUnit;
        return new Vector2(sp.rect.width * scale, sp.rect.height * scale);
    }

    Image Icon(float x, float y)
    {
        GameObject go = new GameObject("Icon", typeof(RectTransform));
        go.transform.SetParent(panel, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        // Top-left pivot, so (x, -y) is the icon's top-left corner.
        rt.pivot      = new Vector2(0f, 1f);
        rt.sizeDelta  = new Vector2(IconSize, IconSize);
        rt.anchoredPosition = new Vector2(x, -y);

        Image img = go.AddComponent<Image>();
        img.raycastTarget = false;
        img.preserveAspect = true;
        img.enabled = false;
        return img;
    }

    TextMeshProUGUI Text(float x, float y, float w, float h, TextAlignmentOptions align)
    {
        GameObject go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(panel, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot     = new Vector2(0f, 1f);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, -y);

        TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
        // The shared style is applied first, and the settings below override it.
        UiText.Apply(t);
        t.color       = Color.white;
        t.alignment   = align;
        t.raycastTarget = false;
        t.richText    = false;
        t.textWrappingMode = TextWrappingModes.NoWrap;
        return t;
    }

    // ---------- lifecycle ----------

    void Show(ShopKeeper k)
    {
        // Every piece of cursor and stock state is reset, so nothing from a previous merchant
        // carries over.
        keeper      = k;
        Open        = true;
        where       = Where.Tabs;
        tab         = Buy;
        row         = 0;
        top         = 0;
        typed       = "";
        answer      = 0;
        // Until FetchStock succeeds the stock lists are empty, so Rows is 0 on the buy tab and
        // Enter on it plays the error sound.
        stockLoaded = false;
        seenVersion = -1;
        seenGear    = -1;
        stockItems.Clear();
        stockEquips.Clear();
        stockError  = "";

        panel.gameObject.SetActive(true);
        Globals.canMove     = false;
        Globals.canOpenMenu = false;
        HudVisible(false);

        // Gear.Refresh runs before Redraw, which reads Gear through Refused and GearDelta.
        Recentre();
        Gear.Refresh();
        LoadPreview();
        Redraw();
        // The first Redraw above shows the purse and an empty list. The coroutine redraws when the
        // reply lands.
        StartCoroutine(FetchStock());
    }

    public static void Close()
    {
        // Safe to call when the shop is not open, in which case it does nothing.
        if (!Open || instance == null) return;
        Open = false;
        instance.panel.gameObject.SetActive(false);
        // Clearing keeper makes a FetchStock reply still in flight see keeper != asked and drop
        // itself.
        instance.keeper = null;
        Globals.canMove     = true;
        Globals.canOpenMenu = true;

        instance.SlideTo(Vector2.zero);
        HudVisible(true);
        Sfx.Play(instance.gameObject, "cancel");
    }

    void Recentre()
    {
        Camera cam = Camera.main;
        if (cam == null || !cam.orthographic) return;

        // orthographicSize is half the view height in world units, so this gives world units per
        // reference pixel. A size of 5 gives 10 / 480 ≈ 0.0208.
        float upp = 2f * cam.orthographicSize / RefH;

        float cx = 525f;
        float cy = 321.5f;

        // Offset of (cx, cy) from the panel centre (320, 240) with y flipped: (205, -81.5)
        // reference pixels. With a size of 5 this is about (4.27, -1.70) world units.
        SlideTo(new Vector2((cx - RefW * 0.5f) * upp, -(cy - RefH * 0.5f) * upp));
    }

    void SlideTo(Vector2 target)
    {
        // Kill(false) leaves Shift where the old tween stopped, and the new tween starts from that
        // value, so a reopen during a slide-back does not jump. SetLink ends the tween with this
        // object.
        if (slide != null && slide.IsActive()) slide.Kill(false);
        slide = DOTween.To(() => MainCamera.Shift, v => MainCamera.Shift = v, target,
                           SlideSeconds).SetEase(Ease.InOutSine).SetLink(gameObject);
    }

    static void HudVisible(bool on)
    {
        if (!on)
        {
            // The leading slash makes Find look only for a root object named UI with a child named
            // Canvas.
            GameObject go = GameObject.Find("/UI/Canvas");
            hud = go == null ? null : go.GetComponent<Canvas>();
            if (hud != null) hud.enabled = false;
            return;
        }
        // Only a canvas found when hiding is re-enabled. Clearing hud makes a repeated call do
        // nothing.
        if (hud != null) hud.enabled = true;
        hud = null;
    }

    IEnumerator FetchStock()
    {
        // Captures the merchant this request belongs to, for the check after the yield.
        ShopKeeper asked = keeper;
        // Ids are sent as comma lists. A null or empty array sends an empty parameter.
        string url = "https://game.example/v2/shop.php?do=list"
                   + "&items="  + Join(keeper.items)
                   + "&equips=" + Join(keeper.equipment);

        // The using block disposes the request on every exit, including each yield break.
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            // A reply for a shop closed since, or left for another merchant, is dropped.
            if (keeper != asked) yield break;
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("[MenuShop] stock failed: " + www.error + "\n" + url);
                stockError = "Impossible de joindre la boutique.";
                Redraw();
                yield break;
            }

            ShopStock s = null;
            // JsonUtility throws on malformed text. The catch turns that into a footer message
            // instead of stopping the coroutine.
            try   { s = JsonUtility.FromJson<ShopStock>(www.downloadHandler.text); }
            catch (System.Exception e)
            {
                Debug.LogWarning("[MenuShop] reply was not JSON (" + e.Message + "):\n"
                                 + www.downloadHandler.text);
                stockError = "Reponse illisible du serveur.";
                Redraw();
                yield break;
            }

            // A reply that parses but lacks ok == 1 is treated the same as an empty shop.
            if (s == null || s.ok != 1)
            {
                Debug.LogWarning("[MenuShop] bad reply: " + www.downloadHandler.text);
                stockError = "Le marchand n'a rien a vendre.";
                Redraw();
                yield break;
            }

            // Null lists become empty ones, so Rows and the index helpers do not meet null.
            stockItems  = s.items  != null ? s.items  : new List<ItemSlot>();
            stockEquips = s.equips != null ? s.equips : new List<GearPiece>();
            stockLoaded = true;
            // An empty but valid stock still sets stockLoaded. The message shows, and Choose
            // refuses to enter the list because Rows is 0.
            if (stockItems.Count + stockEquips.Count < 1) stockError = "Le marchand n'a rien a vendre.";
            Redraw();
        }
    }

    static string Join(int[] ids)
    {
        if (ids == null || ids.Length == 0) return "";
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < ids.Length; i++)
        {
            if (i > 0) sb.Append(',');
            // For example, [3, 7, 12] becomes "3,7,12".
            sb.Append(ids[i]);
        }
        return sb.ToString();
    }

    // ---------- input ----------

    void Update()
    {
        // A queued merchant opens only once no dialog is showing. The return skips input handling
        // on the frame the page appears.
        if (pending != null && !Dialog.Open)
        {
            ShopKeeper k = pending;
            pending = null;
            Show(k);
            return;
        }
        if (!Open) return;

        // Re-asserted on every frame while the shop is open.
        Globals.canMove = false;

        // Changes to the bag or gear made elsewhere redraw the page without any input.
        if (Inventory.Version != seenVersion || Gear.Version != seenGear)
        {
            seenVersion = Inventory.Version;
            seenGear    = Gear.Version;
            Redraw();
        }

        // While a count is being typed, only Typing reads keys, so the arrow keys do nothing.
        if (where == Where.Quantity)
        {
            Typing();
            return;
        }

        // Arrows and WASD are both read. Several can act in one frame, and each one calls Move.
        if (Keys.UpPressed    || Keys.Pressed(Key.W)) Move(-1);
        if (Keys.DownPressed  || Keys.Pressed(Key.S)) Move(+1);
        if (Keys.LeftPressed  || Keys.Pressed(Key.A)) Move(-1, true);
        if (Keys.RightPressed || Keys.Pressed(Key.D)) Move(+1, true);
        // The return keeps the same frame from also handling Escape after Enter.
        if (Keys.Confirm) { Choose(); return; }
        if (Keys.Pressed(Key.X) || Keys.Pressed(Key.Escape)) { Escape.Eat(); Back(); }
    }

    void Move(int by, bool sideways = false)
    {
        if (where == Where.Tabs)
        {
            // Above the tabs there is nowhere to go, so Up does nothing
            // rather than sliding around.
            if (!sideways) return;
            // Clamped without wrapping: Left on Acheter stays on Acheter and plays no sound.
            int n = Mathf.Clamp(tab + by, 0, TabNames.Length - 1);
            if (n == tab) return;
            tab = n;
            // The two tabs list different things, so the cursor restarts at the top.
            row = 0;
            top = 0;
        }
        else if (where == Where.Confirm)
        {
            if (!sideways) return;
            int c = Mathf.Clamp(answer + by, 0, 1);
            if (c == answer) return;
            answer = c;
        }
        else if (where == Where.List)
        {
            if (sideways) return;
            int n = Rows;
            if (n < 1) return;
            // Clamped without wrapping at either end of the list.
            int r = Mathf.Clamp(row + by, 0, n - 1);
            if (r == row) return;
            row = r;
            // Scrolls only as far as needed. With 20 rows, top 0 and row moving to 15, top becomes
            // 1 and rows 1 to 15 are visible.
            if (row < top)                   top = row;
            else if (row >= top + VisibleRows) top = row - VisibleRows + 1;
            // Keeps the window from running past the end, and keeps top at 0 when there are fewer
            // rows than VisibleRows.
            top = Mathf.Clamp(top, 0, Mathf.Max(0, n - VisibleRows));
        }
        // Reached only when something changed, because every unchanged case returned above.
        Sfx.Play(gameObject, "cursor");
        Redraw();
    }

    void Typing()
    {
        // Digits come from the top row or the numpad. A leading zero is accepted, so "05" later
        // parses as 5.
        for (int d = 1; d <= 9; d++)
            if (Keys.Pressed(Key.Digit1 + (d - 1)) || Keys.Pressed(Key.Numpad0 + d))
                if (typed.Length < 2) typed += d.ToString();

        if (Keys.Pressed(Key.Digit0) || Keys.Pressed(Key.Numpad0))
            if (typed.Length < 2) typed += "0";

        if (Keys.Pressed(Key.Backspace) && typed.Length > 0)
            typed = typed.Substring(0, typed.Length - 1);

        // QuantityChosen redraws on its own, so this path returns before the Redraw below.
        if (Keys.Confirm)
        {
            QuantityChosen();
            return;
        }
        if (Keys.Pressed(Key.X) || Keys.Pressed(Key.Escape))
        {
            Escape.Eat();
            Back();
            return;
        }
        // Redraws every frame in this state so each keystroke shows at once.
        Redraw();
    }

    void Choose()
    {
        if (where == Where.Tabs)
        {
            // This catches a buy tab whose stock has not arrived or is empty, and a sell tab with
            // nothing sellable.
            if (Rows < 1)
            {
                Sfx.Play(gameObject, "error");
                return;
            }
            where = Where.List;
            row   = 0;
            top   = 0;
            Sfx.Play(gameObject, "select");
            Redraw();
        }
        else if (where == Where.List)
        {
            Picked();
        }
        else if (where == Where.Confirm)
        {
            Confirmed();
        }
    }

    void Picked()
    {
        // A greyed row is too expensive or is gear already owned. See Refused.
        if (Refused(row))
        {
            // GREYED, NOT HIDDEN: the row stays where it is and will not do
            // anything.
            Sfx.Play(gameObject, "error");
            return;
        }

        // Gear has a count of one and no question to ask about it, since
        // there is no such thing as having two of it.
        if (IsGear(row))
        {
            // typed is always empty while the list has focus, so the count later falls back to 1.
            answer = 0;
            where  = Where.Confirm;
            Sfx.Play(gameObject, "select");
            Redraw();
            return;
        }

        // Selling one is simply sold. You do not sit through two questions
        // selling one, because there is nothing else you could have meant.
        if (tab == Sell && Held(row) <= 1)
        {
            typed  = "1";
            answer = 0;
            where  = Where.Confirm;
            Sfx.Play(gameObject, "select");
            Redraw();
            return;
        }

        // Starts the count from nothing, so "..." is shown.
        typed = "";
        where = Where.Quantity;
        Sfx.Play(gameObject, "select");
        Redraw();
    }

    void QuantityChosen()
    {
        int n;
        // An empty entry, "0" or "00" is rejected and cleared.
        if (!int.TryParse(typed, out n) || n < 1)
        {
            typed = "";
            Sfx.Play(gameObject, "error");
            Redraw();
            return;
        }

        // An over-large count is refused but left in place so it can be edited.
        if (tab == Sell && n > Held(row))
        {
            Sfx.Play(gameObject, "error");
            return;
        }
        // For example, 12 of a 30-Kimas good costs 360 and is refused with 300 Kimas.
        if (tab == Buy && n * UnitPrice(row) > Globals.kimas)
        {
            Sfx.Play(gameObject, "error");
            return;
        }

        answer = 0;
        where  = Where.Confirm;
        Sfx.Play(gameObject, "select");
        Redraw();
    }

    void Confirmed()
    {
        // Non goes back to the list through Back, because Confirm steps back to List.
        if (answer == 1)
        {
            Back();
            return;
        }

        int n = 1;
        // TryParse sets n to 0 when it fails, so an empty typed string reaches the check below and
        // becomes 1.
        int.TryParse(typed, out n);
        if (n < 1) n = 1;

        // DoBuy and DoSell check again and may only play the error sound. Either way the cursor
        // returns to the same list row.
        if (tab == Buy) DoBuy(n);
        else            DoSell(n);

        where = Where.List;
        typed = "";
        Redraw();
    }

    void Back()
    {
        // Tabs closes the shop, List goes to Tabs, and Quantity or Confirm go to List.
        if (where == Where.Tabs) { Close(); return; }
        where = (where == Where.List) ? Where.Tabs : Where.List;
        typed = "";
        Sfx.Play(gameObject, "cancel");
        Redraw();
    }

    // ---------- the two things you can do ----------

    void DoBuy(int n)
    {
        // Gear reaches this point without QuantityChosen, so the purse check is done here as well.
        int cost = n * UnitPrice(row);
        if (cost > Globals.kimas)
        {
            Sfx.Play(gameObject, "error");
            return;
        }

        bool gear = IsGear(row);
        // The bag holds at most 50 stacks. A good already carried adds to its stack, so only a new
        // stack is refused when the bag is full. Gear goes to Gear and skips this check.
        if (!gear && Inventory.Bag.Count >= 50 && Held(row) < 1)
        {
            Sfx.Play(gameObject, "error");
            Chat.Add("Sac plein.");
            return;
        }

        // The Kimas are deducted and persisted before the goods are added.
        Globals.kimas -= cost;
        if (NetSync.instance != null) NetSync.instance.PersistNow();

        if (gear)
        {
            // Gear is added once by id. Its count is always 1 here.
            Gear.Add(GearAt(row).id);
        }
        else
        {
            Inventory.AddAndSay(ItemAt(row).id, n);
        }
        Sfx.Play(gameObject, "select");
    }

    void DoSell(int n)
    {
        // The bag slot shown on this sell row.
        ItemSlot s = MineAt(row);
        if (s == null) { Sfx.Play(gameObject, "error"); return; }

        // Pays the half price per unit. Selling 3 of a good that costs 25 pays 3 * 12 = 36. The
        // price is read before the drop, while the row is still this good.
        int pay = n * UnitPrice(row);
        // n has already been limited to the stack size by QuantityChosen, or is 1 when the stack
        // holds one.
        Inventory.Drop(s.slot, n >= s.qty ? 0 : n);
        Globals.kimas += pay;
        if (NetSync.instance != null) NetSync.instance.PersistNow();
        Sfx.Play(gameObject, "select");
    }

    // ---------- the goods ----------

    int Rows
    {
        get
        {
            // Goods rows first, then gear rows.
            if (tab == Buy) return stockItems.Count + stockEquips.Count;

            int n = 0;
            // The same filter as MineAt, so row indexes and bag slots line up.
            foreach (ItemSlot s in Inventory.Bag) if (s != null && s.keyitem != 1) n++;
            return n;
        }
    }

    /// <summary>
    /// With 3 stocked goods and 2 gear pieces, rows 3 and 4 are gear.
    /// </summary>
    bool IsGear(int i) { return tab == Buy && i >= stockItems.Count; }

    ItemSlot ItemAt(int i)
    {
        if (tab == Buy) return (i >= 0 && i < stockItems.Count) ? stockItems[i] : null;
        return MineAt(i);
    }

    GearPiece GearAt(int i)
    {
        // Shifts past the goods. Row 4 above becomes gear index 1.
        int idx = i - stockItems.Count;
        return (idx >= 0 && idx < stockEquips.Count) ? stockEquips[idx] : null;
    }

    ItemSlot MineAt(int i)
    {
        int n = 0;
        foreach (ItemSlot s in Inventory.Bag)
        {
            if (s == null || s.keyitem == 1) continue;
            // Counts only the slots that Rows counts, so sell row i maps to the i-th such slot.
            if (n == i) return s;
            n++;
        }
        return null;
    }

    string NameAt(int i)
    {
        if (IsGear(i)) { GearPiece p = GearAt(i); return p != null ? p.name : ""; }
        ItemSlot s = ItemAt(i);
        return s != null ? s.name : "";
    }

    string DetailsAt(int i)
    {
        if (IsGear(i))
        {
            GearPiece p = GearAt(i);
            if (p == null) return "";
            return "Nv:" + p.req_level
                 + "   atk" + Signed(p.atk) + "   def" + Signed(p.def)
                 + "   mag" + Signed(p.mag) + "   esp" + Signed(p.esp)
                 + "   luck" + Signed(p.luck) + "   vit" + Signed(p.vit);
        }
        ItemSlot s = ItemAt(i);
        return s != null ? s.details : "";
    }

    /// <summary>
    /// What equipping this piece would do to the numbers, compared with what
    /// is worn in its slot, shown before you commit rather than after.
    /// </summary>
    string GearDelta(int i)
    {
        GearPiece p = GearAt(i);
        if (p == null) return "";

        // If the piece's slot is not among Gear.Slots, nothing is treated as worn and the delta
        // equals the piece's own stats.
        int slot = System.Array.IndexOf(Gear.Slots, p.slot);
        GearPiece worn = slot < 0 ? null : Gear.InSlot(slot);

        string[] names = { "Atk", "Def", "Mag", "Esp", "Luck", "Vit" };
        StringBuilder sb = new StringBuilder();
        for (int k = 0; k < names.Length; k++)
        {
            // Stat(k) follows the order of names. A new Atk of 12 against 9 worn gives "Atk+3" in
            // green, and zero deltas are left uncoloured.
            int delta = p.Stat(k) - (worn == null ? 0 : worn.Stat(k));
            if (k > 0) sb.Append("   ");
            if      (delta > 0) sb.Append("<color=#0A6E0A>");
            else if (delta < 0) sb.Append("<color=#A80000>");
            sb.Append(names[k]).Append(Signed(delta));
            if (delta != 0) sb.Append("</color>");
        }
        return sb.ToString();
    }

    /// <summary>
    /// 0 gives "+0" and -4 gives "-4".
    /// </summary>
    static string Signed(int v) { return (v >= 0 ? "+" : "") + v; }

    string SpriteAt(int i)
    {
        if (IsGear(i)) { GearPiece p = GearAt(i); return p != null ? p.sprite : ""; }
        ItemSlot s = ItemAt(i);
        return s != null ? s.sprite : "";
    }

    int UnitPrice(int i)
    {
        // A missing entry costs 0. On the sell tab integer division rounds down: 25 gives 12 and 1
        // gives 0.
        int price = IsGear(i) ? (GearAt(i) != null ? GearAt(i).price : 0)
                              : (ItemAt(i) != null ? ItemAt(i).price : 0);

        // Sold back at half what it cost.
        return tab == Sell ? price / 2 : price;
    }

    int Held(int i)
    {
        // On the buy tab, the stack of the same goods the bag already holds.
        ItemSlot s = tab == Sell ? MineAt(i)
                   : ItemAt(i) != null ? Inventory.Bag.Find(b => b != null && b.id == ItemAt(i).id) : null;
        // Gear rows on the buy tab have no ItemAt entry, so they report 0.
        return s != null ? s.qty : 0;
    }

    bool Refused(int i)
    {
        // Sell rows are never greyed.
        if (tab != Buy) return false;
        // Judged on the price of a single unit. Larger counts are checked in QuantityChosen.
        if (UnitPrice(i) > Globals.kimas) return true;
        if (IsGear(i))
        {
            GearPiece p = GearAt(i);
            // Gear already found in Gear is refused, which limits each piece to one purchase.
            return p == null || Gear.Find(p.id) != null;
        }
        return false;
    }

    // ---------- drawing ----------

    void Redraw()
    {
        purse.text = "Vous avez " + Globals.kimas + " Kimas";

        // True when the cursor is in the list or a question and at least one row exists.
        bool onRow = where != Where.Tabs && Rows > 0;
        priceLine.text = !onRow ? ""
                       : tab == Buy ? "Prix : " + UnitPrice(row) + " Kimas"
                       :              "Retour de " + UnitPrice(row) + " Kimas";

        DrawFooter(onRow);

        for (int i = 0; i < VisibleRows; i++)
        {
            int n = top + i;
            // Buy rows also need stockLoaded. Sell rows come straight from the bag.
            bool shown = n < Rows && (tab == Sell || stockLoaded);

            if (!shown)
            {
                rowIcons[i].enabled = false;
                rowNames[i].text    = "";
                rowPrices[i].text   = "";
                continue;
            }

            Sprite sp = Inventory.Icon(SpriteAt(n));
            // A refused row greys its icon, name and price together.
            Color  c  = Refused(n) ? LockedColour : Color.white;

            rowIcons[i].sprite   = sp;
            rowIcons[i].enabled  = sp != null;
            rowIcons[i].color    = c;

            // When selling, a stack shows how many you carry.
            rowNames[i].text     = tab == Sell && Held(n) > 1
                                   ? NameAt(n) + " (x" + Held(n) + ")" : NameAt(n);
            rowNames[i].color    = c;
            // Per-unit price, already halved on the sell tab.
            rowPrices[i].text    = UnitPrice(n).ToString();
            rowPrices[i].color   = c;
        }

        // Placed after the rows so the hand uses the final row and top.
        PlaceHand();
    }

    void DrawFooter(bool onRow)
    {
        bool asking = where == Where.Quantity || where == Where.Confirm;

        // These labels overlap on the footer lines, so each state blanks the ones it does not use.
        if (!asking) { question.text = ""; entry.text = ""; }
        if (asking) statLine.text = "";
        if (where != Where.Confirm) { answers[0].text = ""; answers[1].text = ""; }
        if (asking) footer.text = "";

        if (where == Where.Quantity)
        {
            question.text = tab == Buy ? "Acheter combien de fois ?"
                                       : "Vendre combien de fois ?";
            // "..." shows until a digit is typed.
            entry.text    = typed == "" ? "..." : typed;
            return;
        }

        if (where == Where.Confirm)
        {
            // Uses the same fallback as Confirmed, so the question quotes the count that will be
            // used. Typing "4" for a 30-Kimas good asks about 120 Kimas.
            int n = 1;
            int.TryParse(typed, out n);
            if (n < 1) n = 1;

            string lot = n + " " + NameAt(row);
            int amount = n * UnitPrice(row);
            question.text = tab == Buy
                          ? "Vous allez acheter " + lot + " pour " + amount + " Kimas, proceder ?"
                          : "Vous allez vendre "  + lot + " pour " + amount + " Kimas, proceder ?";
            entry.text  = "";
            answers[0].text = "Oui";
            answers[1].text = "Non";
            return;
        }

        // Stock errors show only on the buy tab. The sell tab lists the bag regardless.
        if (tab == Buy && stockError != "")
        {
            footer.text = stockError;
            return;
        }

        // For gear, the question line holds the heading and statLine holds the coloured deltas.
        if (onRow && IsGear(row))
        {
            // For gear the footer shows what it would do to your numbers,
            // green for up and red for down.
            footer.text     = "";
            question.text   = "Equiper ceci aura cet effet sur vos stats :";
            statLine.text   = GearDelta(row);
            return;
        }

        statLine.text = "";
        // Other rows show the item's own details text.
        footer.text   = onRow ? DetailsAt(row) : "";
    }

    void PlaceHand()
    {
        // The tab mark sits just off the tab's left end.
        tabMark.anchoredPosition = new Vector2(TabX[tab] - TabHandGap,
                                               -(TabY + (TabH - HandH) / 2f + HandDrop));

        if (where == Where.Tabs)
        {
            // At tab level the tab mark alone does the pointing.
            hand.gameObject.SetActive(false);
            return;
        }

        if (where == Where.Confirm)
        {
            hand.gameObject.SetActive(true);
            // Oui puts the hand at x 17 and Non at x 167, both at y -449.
            hand.anchoredPosition = new Vector2(AnswerX[answer] - AnswerHandGap,
                                                -(AnswerY + (AnswerH - HandH) / 2f + HandDrop));
            return;
        }

        // Quantity is the only state left here, and it shows no hand.
        if (where != Where.List)
        {
            hand.gameObject.SetActive(false);
            return;
        }

        hand.gameObject.SetActive(true);
        // Row 16 with top 2 gives slot 14, so y is 361 and the hand sits at y -364.5.
        int visible = Mathf.Clamp(row - top, 0, VisibleRows - 1);
        float y = ListY + ListPad + visible * RowPitch;
        hand.anchoredPosition = new Vector2(RowHandX, -(y + (RowPitch - HandH) / 2f + HandDrop));
    }
}
