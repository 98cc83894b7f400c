// Stand-in for the inn map's hand-placed merchants: a shopkeeper and an innkeeper behind the counter.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public const string InnMap = "Vesparae/Western Noxiromel/Namia/INN_2";

        static partial void AddTradePieces(string map)
        {
            if (map != InnMap) return;

            // Both face Down: the player speaks to them from below, looking up. The solid box is the
            // body; the trigger below it is where the player stands to talk.
            var shop = Sprite("ShopKeeper", null, new Vector2(21.5f, -15.5f));
            Box(shop, new Vector2(0.8f, 0.6f), false);
            Box(shop, new Vector2(1f, 1f), true).offset = new Vector2(0f, -0.7f);
            var keeper = shop.AddComponent<ShopKeeper>();
            keeper.facing = ShopKeeper.Way.Down;
            keeper.items = new[] { 1, 2, 4 };
            keeper.equipment = new[] { 101, 102, 104, 105, 106 };

            var inn = Sprite("Innkeeper", null, new Vector2(25.5f, -15.5f));
            Box(inn, new Vector2(0.8f, 0.6f), false);
            Box(inn, new Vector2(1f, 1f), true).offset = new Vector2(0f, -0.7f);
            var host = inn.AddComponent<Innkeeper>();
            host.facing = ShopKeeper.Way.Down;
            host.price = 20;
            host.teleportToScene = InnMap;
            host.coordX = 34.5f;
            host.coordY = -10.5f;
            host.coordDir = "down";
        }
    }
}
