// Stand-in for the world maps' hand-placed objects: map configs, a sign, a teleport each way, a revival
// portal on each map, experience, and the scenery that runs by itself (fireplace, strip, layer order, group alpha, sun, PvP icons).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        public const string FieldMap = "Vesparae/Western Noxiromel/Namia/Plaine";

        // Where each teleport stands and where it puts the player (beside the other map's teleport).
        public static readonly Vector2 InnTeleport = new Vector2(30.5f, -24.5f), FieldTeleport = new Vector2(24f, -3.5f);
        public static readonly Vector2 InnArrival = new Vector2(30.5f, -22.5f), FieldArrival = new Vector2(24f, -6f);
        // The field's gate to the capture-the-flag lobby and back.
        public static readonly Vector2 LobbyGate = new Vector2(40f, -20f), LobbyArrival = new Vector2(24f, -34f);
        public static readonly Vector2 LobbyExit = new Vector2(24f, -36.5f), LobbyExitArrival = new Vector2(40f, -22f);

        static partial void AddWorldPieces(string map)
        {
            var root = GameObject.Find("/Map").transform;
            var player = GameObject.Find("/Player");

            // Every map: experience, the PvP icons on the HUD, and the player's layers ordered as one.
            Make("Experience", root).AddComponent<Experience>();
            var box = GameObject.Find("/UI/Canvas/MainBox").transform;
            UiObject("pvp_ico", box).AddComponent<Image>();
            UiObject("pvp_ico_txt", box).AddComponent<Image>();
            string[] bottomFirst = { "Skeleton", "Body", "Hairstyle", "Head", "Weapon" };
            for (int i = 0; i < bottomFirst.Length; i++)
                player.transform.Find(bottomFirst[i]).GetComponent<SpriteRenderer>().sortingOrder = i + 1;
            player.AddComponent<GroupAlpha>();

            if (map == InnMap)
            {
                var inn = Piece("MapConfig", root, Vector2.zero);
                inn.AddComponent<MapConfig>().safeZone = true;
                inn.SetActive(true);

                // The board left of the counter: its post is solid, the box around it is where one reads.
                var sign = Piece("Panneau", root, new Vector2(17.5f, -17.85f));
                sign.AddComponent<SpriteRenderer>();
                Box(sign, new Vector2(0.8f, 0.5f), false);
                Box(sign, new Vector2(1.8f, 1.6f), true);
                sign.AddComponent<Sign>().lines = new[] {
                    "Auberge de Namia. Une nuit : 20 Kimas.",
                    "La porte au sud-est mène à la plaine.",
                };
                sign.SetActive(true);

                Teleporter(root, InnTeleport, FieldMap, FieldArrival, "down");

                Portal(root, new Vector2(12.5f, -25.5f));

                var fire = Piece("Foyer", root, new Vector2(6.5f, -8.5f));
                Sprite("Top", fire.transform, new Vector2(0f, 1f));
                Sprite("Bottom", fire.transform, Vector2.zero);
                fire.AddComponent<Foyer>();
                fire.SetActive(true);

                // A barrel by the path from the counter: drawn over the player once he is above it.
                Sprite("Tonneau", root, new Vector2(26.5f, -19.5f), "Props/barrel").AddComponent<AdjustLayerOrder>();
            }
            else if (map == FieldMap)
            {
                var config = Piece("MapConfig", root, Vector2.zero).AddComponent<MapConfig>();
                config.safeZone = false;
                config.limitCamera = true;
                config.cameraMin = new Vector2(2f, -38f);
                config.cameraMax = new Vector2(46f, -1f);
                config.gameObject.SetActive(true);

                Teleporter(root, FieldTeleport, InnMap, InnArrival, "up");
                Teleporter(root, LobbyGate, CtfLobby, LobbyArrival, "up");
                Portal(root, new Vector2(10f, -10f));

                // A stream across the field, tiled six times and scrolling.
                var strip = Sprite("Ruisseau", root, new Vector2(24f, -30f), "Chipsets/Interieure 1");
                strip.AddComponent<LoopingSprite>().lengthInTiles = 6f;

                Make("SunShadows", root).AddComponent<SunShadows>();
            }
        }

        /// <summary>The revival portal: its sprite child only shows while the player is down.</summary>
        static void Portal(Transform root, Vector2 at)
        {
            var portal = Piece("RevivalPoint", root, at);
            Box(portal, new Vector2(1.5f, 1.5f), true);
            Sprite("Portal", portal.transform, Vector2.zero, "Events/evento2");
            portal.AddComponent<RevivalPoint>();
            portal.SetActive(true);
        }

        static void Teleporter(Transform root, Vector2 at, string to, Vector2 arrival, string dir)
        {
            var go = Piece("Teleport", root, at);
            Box(go, new Vector2(1f, 1f), true);
            var t = go.AddComponent<Teleport>();
            t.teleportToScene = to;
            t.coordX = arrival.x;
            t.coordY = arrival.y;
            t.coordDir = dir;
            go.SetActive(true);
        }

        /// <summary>Made switched off and placed, so its fields are set before it wakes, as a scene's are.</summary>
        static GameObject Piece(string name, Transform parent, Vector2 at)
        {
            var go = Make(name, parent);
            go.SetActive(false);
            go.transform.position = at;
            return go;
        }
    }
}
