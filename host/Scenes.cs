// Host scene builders: scenes are engine assets, so each scene the code loads by name is built here
// with just the objects its scripts look up or that the scene would hold.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// This name is passed to Engine.Boot by Program.Boot, and Build treats it as the first
        /// scene.
        /// </summary>
        public const string Launcher = "Launcher";

        /// <summary>The scene last built, for the status line.</summary>
        public static string Current = "";

        /// <summary>What a click on an object does (a Button's onClick in the scene).</summary>
        public static readonly Dictionary<GameObject, Action> Clicks = new Dictionary<GameObject, Action>();

        /// <summary>
        /// These partial hooks are implemented in the other Scenes parts, and each one checks the
        /// name itself. A hook with no implementation is dropped by the language, so its call does
        /// nothing.
        /// </summary>
        static partial void AddWorldPieces(string map);
        static partial void AddTradePieces(string map);
        static partial void AddCtfScenes(string name);

        /// <summary>
        /// Returns false for a name it does not know, and that scene gets no objects. Current is
        /// still set to the name.
        /// </summary>
        public static bool Build(string name)
        {
            Current = name;
            // Clears the click actions of the old scene's objects so a click cannot reach them.
            Clicks.Clear();
            if (name == Launcher) { BuildLauncher(); return true; }
            if (name == "LoginQueue") { Make("LoginQueue").AddComponent<LoginQueue>(); return true; }
            if (name == "Scenes/CharacterCreation") { BuildCreation(); return true; }
            if (!name.StartsWith("Scenes/World/")) return false;
            // For example, "Scenes/World/Vesparae/CTF/Lobby" gives the map "Vesparae/CTF/Lobby".
            // The lobby hook takes the full name and the other two take the map.
            string map = name.Substring("Scenes/World/".Length);
            // Runs first because the pieces after it look up /Map, /Player and /UI/Canvas/MainBox,
            // which BuildWorld creates.
            BuildWorld();
            AddCtfScenes(name);
            AddWorldPieces(map);
            AddTradePieces(map);
            return true;
        }

        public static GameObject Make(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps a zero local position and so starts
            // where its parent is.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static GameObject Sprite(string name, Transform parent, Vector2 pos, string sheet = null)
        {
            var go = Make(name, parent);
            // The position is local, so it is a world position only when there is no parent.
            go.transform.localPosition = pos;
            var sr = go.AddComponent<SpriteRenderer>();
            // Without a sheet the renderer has no sprite, and Program's Sprites listing skips it.
            if (sheet != null) sr.sprite = Resources.Load<Sprite>(sheet);
            return go;
        }

        public static BoxCollider2D Box(GameObject go, Vector2 size, bool trigger)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        static GameObject UiObject(string name, Transform parent)
        {
            // The RectTransform is given at creation, because UI components such as Image and Text
            // are built on one.
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static Text Label(string name, Transform parent, string text)
        {
            var t = UiObject(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        static Transform Canvas(string name, Transform parent = null)
        {
            var go = UiObject(name, parent);
            go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            return go.transform;
        }

        static InputField Field(string name, Transform parent, bool masked)
        {
            var go = UiObject(name, parent);
            var field = go.AddComponent<InputField>();
            // The field's text is drawn by a child Label named "Text".
            field.textComponent = Label("Text", go.transform, "");
            if (masked) field.contentType = InputField.ContentType.Password;
            return field;
        }

        static void BuildLauncher()
        {
            var canvas = Canvas("Canvas");
            Field("Pseudo", canvas, false);
            Field("Pass", canvas, true);
            var console = Label("Console", canvas, "");
            var button = UiObject("Connexion", canvas);
            button.AddComponent<Image>();
            var launch = button.AddComponent<Launch>();
            launch.normalImage = Resources.Load<Sprite>("UI/launcher/bouton");
            launch.hoverImage = Resources.Load<Sprite>("UI/launcher/bouton_hover");
            launch.console = console;
            // This entry is what Program.Click runs for "Connexion", after the pointer-enter on
            // Launch.
            Clicks[button] = launch.Click;
            Make("Load").AddComponent<Load>().console = console;

            var screens = Make("LoadingScreens");
            screens.AddComponent<Loading>();
            var holder = Canvas("Canvas", screens.transform);
            // The five screens are numbered 1 to 5 to match their resource names. Each starts
            // inactive and fully transparent.
            for (int i = 1; i <= 5; i++)
            {
                var screen = UiObject("chargement" + i, holder);
                var image = screen.AddComponent<Image>();
                image.sprite = Resources.Load<Sprite>("LoadingScreens/chargement" + i);
                image.color = new Color(1f, 1f, 1f, 0f);
                screen.SetActive(false);
            }
        }

        static void BuildCreation()
        {
            var canvas = Canvas("Canvas");
            var go = Make("CharacterCreation");
            go.AddComponent<AudioSource>();
            var cc = go.AddComponent<CharacterCreation>();
            cc.race_humain = Label("Humain", canvas, "Humain").gameObject;
            cc.race_elfe = Label("Elfe", canvas, "Elfe").gameObject;
            cc.race_orque = Label("Orque", canvas, "Orque").gameObject;
            cc.race_loup = Label("Loup", canvas, "Loup").gameObject;
            cc.race_elfeNoir = Label("ElfeNoir", canvas, "Elfe noir").gameObject;
            cc.sex_male = Label("Homme", canvas, "Homme").gameObject;
            cc.sex_female = Label("Femme", canvas, "Femme").gameObject;
            cc.selection_espece = Label("SelectionEspece", canvas, "> Espece").gameObject;
            cc.selection_cheveux = Label("SelectionCheveux", canvas, "> Coiffure").gameObject;
            cc.selection_terminer = Label("SelectionTerminer", canvas, "> Terminer").gameObject;
            cc.preview_race = UiObject("PreviewRace", canvas);
            cc.preview_race.AddComponent<Image>();
            cc.preview_hairstyle = UiObject("PreviewHairstyle", canvas);
            cc.preview_hairstyle.AddComponent<Image>();
        }

        /// <summary>What every world map holds: its floor, the player rig, the camera and the HUD.</summary>
        static void BuildWorld()
        {
            var grid = Make("Grid", Make("Map").transform);
            var floor = Make("Floor", grid.transform).AddComponent<Tilemap>();
            // Tiles x 0 to 47 and y -40 to -1, which is 48 by 40, or 1920 cells, below and to the
            // right of the origin.
            for (int x = 0; x < 48; x++)
                for (int y = -40; y < 0; y++)
                    floor.SetTile(new Vector3Int(x, y, 0));

            var player = Make("Player");
            player.AddComponent<Rigidbody2D>();
            Box(player, new Vector2(0.6f, 0.4f), false);
            // The parts are created in this order, and WorldPieces finds them by these names to
            // set their sorting order.
            foreach (var part in new[] { "Skeleton", "Body", "Hairstyle", "Weapon", "Head" })
                Sprite(part, player.transform, Vector2.zero);
            var hitbox = Sprite("Hitbox", player.transform, Vector2.zero);
            // The hitbox is a trigger but starts disabled, and its renderer is hidden too.
            Box(hitbox, new Vector2(0.8f, 0.8f), true).enabled = false;
            hitbox.GetComponent<SpriteRenderer>().enabled = false;
            var nameCanvas = Canvas("PlayerName", player.transform);
            Label("Text", nameCanvas, "");
            nameCanvas.gameObject.AddComponent<Name>().playerTransform = player.transform;
            player.AddComponent<Movement>();
            player.AddComponent<Attack>();
            player.AddComponent<PlayerDamage>();

            var cam = Make("Main Camera");
            var camera = cam.AddComponent<Camera>();
            camera.orthographic = true;
            // A half height of 5 units shows 10 units high, and with a 4:3 aspect about 13.33
            // units wide.
            camera.orthographicSize = 5f;
            camera.aspect = 4f / 3f;
            cam.AddComponent<MainCamera>().Target = player.transform;

            // The path UI/Canvas/MainBox is the one WorldPieces looks up to add the PvP icons.
            var box = UiObject("MainBox", Canvas("Canvas", Make("UI").transform)).transform;
            Bar(box, "HP").gameObject.AddComponent<Life>();
            Bar(box, "MP").gameObject.AddComponent<Mana>();
        }

        static Transform Bar(Transform box, string name)
        {
            var bar = UiObject(name, box).transform;
            // The bar is made of Left, then Repeat with a size of 91 by 8, then Right, which is a
            // child of Repeat.
            UiObject("Left", bar).AddComponent<Image>();
            var repeat = UiObject("Repeat", bar);
            repeat.AddComponent<Image>();
            repeat.GetComponent<RectTransform>().sizeDelta = new Vector2(91f, 8f);
            UiObject("Right", repeat.transform).AddComponent<Image>();
            return bar;
        }
    }
}
