// The menus and trade: the main menu, Objets, Equipements, the shop and the inn, then the rules they rest on.
using System.Linq;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test opens its own Play inside a using, so every test starts from reset statics and a
    /// new server, and disposing it stops both; the assembly attribute in the harness keeps the
    /// tests serial, which matters because all of this state is static.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Booting this scene path skips the launcher and the login, so InWorld never calls LogIn.
        /// </summary>
        const string Inn = "Scenes/World/Vesparae/Western Noxiromel/Namia/INN_2";
        /// <summary>
        /// Item ids looked up through Item(id); the trailing underscore keeps Key_ apart from the
        /// input-system Key enum used on every press.
        /// </summary>
        const int Potion = 1, Plume = 2, Key_ = 3, Caisse = 4;

        /// <summary>Straight into the inn map, once the bag and the gear have come from the server.</summary>
        static Play InWorld(int kimas = 250, int level = 3)
        {
            // Kimas and level are set only after the Play constructor, because ResetStatics inside
            // it would put any earlier values back to their first ones.
            var game = new Play(Inn);
            Globals.kimas = kimas;
            Globals.level = level;
            // The menu rows the tests walk through assume this exact bag of four stacks and the
            // gear piece 101, so nothing starts until the server has sent both.
            Assert.True(Play.Until(() => Inventory.Bag.Count == 4 && Gear.Find(101) != null), "no bag or gear");
            return game;
        }

        /// <summary>
        /// Play.Press steps two frames after each key, so every key in the list lands on its own
        /// frames.
        /// </summary>
        static void Press(params Key[] keys) { foreach (var k in keys) Play.Press(k); }
        static ItemSlot Item(int id) => Inventory.Bag.Find(s => s.id == id);
        static bool Shows(string text) => Play.Screen.Contains(text);
        /// <summary>
        /// A shorter limit than Until's default of twenty seconds.
        /// </summary>
        static bool Wait(System.Func<bool> done) => Play.Until(done, 10);
        /// <summary>
        /// Clearing after the read means the next call only sees sounds played since this one;
        /// tests call it once beforehand to drop older sounds.
        /// </summary>
        static string Heard() { var h = string.Join(",", AudioSource.Heard); AudioSource.Heard.Clear(); return h; }
        /// <summary>
        /// Looked up again on every use, so it follows a player rebuilt by a scene reload.
        /// </summary>
        static Transform Player => GameObject.Find("/Player").transform;

        /// <summary>Stands the player below one of the two merchants, looking up at him.</summary>
        static void Face(float x)
        {
            // The tests use x = 21.5 for the shop merchant and x = 25.5 for the innkeeper; facing
            // up plus a tenth of a second of frames lets the next Space reach him.
            Player.position = new Vector3(x, -16f, 0f);
            Movement.player_anim_direction = "up";
            Play.Run(0.1f);
        }

        // ---------- the jobs ----------

        [Fact]
        public void EscapeOpensTheTitleMenuWhoseEntriesOpenThePanels()
        {
            using var game = InWorld();
            Press(Key.Escape);
            Assert.True(MainMenu.Open);
            Assert.Contains("/MainMenu/Menu/Text: Equipements", Play.Screen);
            var at = Player.position;
            // While the title menu is open, holding an arrow must not move the player.
            Play.Hold(Key.LeftArrow, 0.4f);
            Assert.Equal(at, Player.position);
            Press(Key.Space);
            Assert.True(Shows("/MainMenu/Objets/Text: Attribuer"));
            Press(Key.Escape);
            Assert.True(MainMenu.Open);
            Assert.False(Shows("Attribuer"));
            Press(Key.DownArrow, Key.Space);
            Assert.True(Shows("/MainMenu/Equipements/Text: Attaque"));
            // X backs out one level at a time: first to the title menu, then closed.
            Press(Key.X);
            Assert.True(Shows("/MainMenu/Menu/Text: Objets"));
            Press(Key.X);
            Assert.False(MainMenu.Open);
            // Once the menu is closed, the same hold moves the player again.
            Play.Hold(Key.LeftArrow, 0.4f);
            Assert.NotEqual(at, Player.position);

            // Not while chatting, in a dialog, or on the press that closed one.
            Press(Key.Enter);
            // Enter opens the chat, and the Escape that leaves it must not also open the menu.
            Assert.True(Chat.Typing);
            Press(Key.Escape);
            Assert.False(Chat.Typing);
            Assert.False(MainMenu.Open);
            Dialog.Show("Bonjour");
            Play.Run(0.1f);
            // This Escape only closes the dialog; the menu needs a second Escape.
            Press(Key.Escape);
            Assert.False(Dialog.Open);
            Assert.False(MainMenu.Open);
            Press(Key.Escape);
            Assert.True(MainMenu.Open);
        }

        [Fact]
        public void ObjetsListsTheBagAndUsesAPotionAndTheCrate()
        {
            using var game = InWorld();
            // With 10 HP, the potion's 30 gives the expected 40.
            Globals.currentHP = 10;
            Press(Key.Escape, Key.Space);
            string screen = Play.Screen;
            Assert.Contains("/MainMenu/Objets/Text: Potion", screen);
            Assert.Contains("/MainMenu/Objets/Text: Rend 30 PV.", screen);
            Assert.Contains("/MainMenu/Objets/Text: x 3", screen);
            Assert.Contains("/MainMenu/Objets/Text: Caisse", screen);
            Press(Key.Space, Key.Space);                      // Utiliser, the potion
            Assert.Equal(40, Globals.currentHP);
            // HP changes at once, but the quantity only drops from 3 to 2 once the server has
            // answered, hence the wait.
            Assert.True(Wait(() => Item(Potion).qty == 2));
            Assert.True(Shows("/MainMenu/Objets/Text: x 2"));

            Press(Key.Space, Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.Space);
            // Using the crate closes the menu, and the item stays in the bag.
            Assert.True(Crate.Active);
            Assert.False(MainMenu.Open);
            Assert.Equal(1, Item(Caisse).qty);                // a tool is kept
            // The crate is used a second time from the menu, which turns it off.
            Press(Key.Escape, Key.Space, Key.Space, Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.Space);
            Assert.False(Crate.Active);
        }

        [Fact]
        public void RangerJeterAndAttribuerWorkAndABoundKeyUsesItsItem()
        {
            using var game = InWorld();
            // A count of 0 drops the whole stack, so the potion leaves the bag.
            Inventory.Drop(Item(Potion).slot, 0);
            Assert.True(Wait(() => Item(Potion) == null));
            // The two re-added potions form a new stack at the end of the bag, and the chat says
            // "+2 Potion".
            Inventory.AddAndSay(Potion, 2);
            Assert.True(Wait(() => Item(Potion) != null));
            Assert.Equal("+2 Potion", Chat.Log.Last());
            Assert.Equal(Potion, Inventory.Bag.Last().id);     // given after the rest
            Press(Key.Escape, Key.Space, Key.RightArrow, Key.Space);   // Ranger
            // After sorting, the potion is first, in slot 1.
            Assert.True(Wait(() => Inventory.Bag[0].id == Potion && Inventory.Bag[0].slot == 1));

            Press(Key.RightArrow, Key.Space, Key.DownArrow, Key.Space);   // Jeter, Plume
            Assert.True(Shows("Jeter cet objet ?"));
            Press(Key.Space);                                             // une fois
            // Dropping once takes Plume from 5 to 4.
            Assert.True(Wait(() => Item(Plume).qty == 4));

            Press(Key.RightArrow, Key.Space, Key.Space);                  // Attribuer, the potion
            Assert.True(Shows("Attribuer a quelle position ?"));
            // Position 16 and an empty entry both leave the prompt up; only 3 moves on to the key
            // question.
            Press(Key.Digit1, Key.Digit6, Key.Enter);
            Assert.True(Shows("Attribuer a quelle position ?"));
            Press(Key.Enter);
            Assert.True(Shows("Attribuer a quelle position ?"));
            Press(Key.Digit3, Key.Enter);
            Assert.True(Shows("Quelle touche pour activation ?"));
            Press(Key.R);
            Assert.True(Wait(() => Shows("/MainMenu/Objets/Text: Pos. 3   [R]")));
            Press(Key.Escape, Key.Escape);
            Assert.False(MainMenu.Open);

            // With the menu closed, the bound R uses the potion: 10 + 30 = 40 HP, and the stack
            // goes from 2 to 1.
            Globals.currentHP = 10;
            Press(Key.R);
            Assert.Equal(40, Globals.currentHP);
            Assert.True(Wait(() => Item(Potion).qty == 1));
        }

        [Fact]
        public void ChangesAreStillThereAfterANewLogin()
        {
            // A full launcher login, unlike InWorld, so the second login below goes through the
            // same path.
            using var game = new Play();
            game.LogIn();
            Assert.True(Wait(() => Inventory.Bag.Count == 4 && Gear.Find(101) != null));
            // Plume goes from 5 to 3, bar slot 5 gets the potion on key T, and piece 101 is worn;
            // the wait below lets the server store all three.
            Inventory.Drop(Item(Plume).slot, 2);
            Inventory.SetBar(5, Potion, "T");
            Gear.Equip(101);
            Assert.True(Wait(() => Item(Plume).qty == 3 && Inventory.BarSlot(5) != null));

            // Rebooting without a new Play keeps the same server and its stored data, while the
            // client's bag, bar and launch flag are cleared by hand, because ResetStatics does not
            // run here.
            Engine.Reset();
            Inventory.Bag.Clear();
            Inventory.Bar.Clear();
            Launch.allowLaunch = false;
            Engine.SceneBuilder = Scenes.Build;
            Engine.Boot(Scenes.Launcher, typeof(Globals).Assembly);
            game.LogIn();
            // Every value checked here can only have come back from the server: 3 Plume, key T,
            // and attack 4 from the worn piece.
            Assert.True(Wait(() => Inventory.Bag.Count == 4 && Gear.InSlot(0) != null));
            Assert.Equal(3, Item(Plume).qty);
            Assert.Equal("T", Inventory.BarSlot(5).key);
            Assert.Equal(4, Globals.gear_atk);
        }

        [Fact]
        public void EquipementsListsASlotsPiecesAndWearsOne()
        {
            using var game = InWorld();
            Press(Key.Escape, Key.DownArrow, Key.Space, Key.Space);   // Equipements, Arme
            string screen = Play.Screen;
            // The first row always empties the slot; a piece above the player's level shows its
            // level next to its name.
            Assert.Contains("/MainMenu/Equipements/Text: Vide / Retirer", screen);
            Assert.Contains("/MainMenu/Equipements/Text: Epée courte", screen);
            Assert.Contains("/MainMenu/Equipements/Text: Hache de guerre  (Nv.8)", screen);
            Press(Key.DownArrow);
            // Moving onto Epée courte switches Arrow0 to its preview frame.
            Assert.True(Shows("/MainMenu/Equipements/Arrow0 [menu_equiparr_1]"));
            Press(Key.Space);
            Assert.Equal(4, Globals.gear_atk);
            Assert.True(Shows("/MainMenu/Equipements/Text: Epée courte\n/MainMenu/Equipements/Text: Écu"));

            Press(Key.Space, Key.DownArrow, Key.DownArrow, Key.Space);   // the axe, level 8
            // At level 3 the level-8 axe is refused with the error sound, and attack stays 4.
            Assert.Equal("error", Heard().Split(',').Last());
            Assert.Equal(4, Globals.gear_atk);
            Press(Key.UpArrow, Key.UpArrow, Key.Space);                  // Vide / Retirer
            // Vide / Retirer takes off the weapon, so attack is 0 and the slot name is empty.
            Assert.Equal(0, Globals.gear_atk);
            Assert.Equal("", Gear.NameInSlot(0));

            Press(Key.Space, Key.DownArrow, Key.DownArrow);              // the axe's row, when the
            // The cursor is left on the axe's row; with start_gear edited and another uid, the
            // refresh comes back without the axe (id 103), so the list gets shorter under the
            // cursor.
            game.Server.Data["shop"]["start_gear"] = new JsonArray(101); // gear comes back without it
            Globals.uid = "Other";
            Gear.Refresh();
            Assert.True(Wait(() => Gear.Find(103) == null));
            // Space on the row that disappeared equips Epée courte, the last row that remains.
            Press(Key.Space);                                            // the cursor is on the last row
            Assert.Equal("Epée courte", Gear.NameInSlot(0));
        }

        [Fact]
        public void TheShopSellsAndBuysBack()
        {
            using var game = InWorld();
            Face(21.5f);
            Press(Key.Space);
            // The first Space opens the merchant's line and the second opens the shop, whose stock
            // arrives from the server.
            Assert.True(Shows("Nous avons tout ce que vous désirez !"));
            Press(Key.Space);
            Assert.True(MenuShop.Open);
            Assert.True(Wait(() => Shows("/ShopMenu/Shop/Text: Anneau de sagesse")));
            Play.Run(0.4f);
            // After 0.4 s the camera is shifted and the UI canvas is hidden while the shop is
            // open.
            Assert.NotEqual(Vector2.zero, MainCamera.Shift);
            Assert.False(GameObject.Find("/UI/Canvas").GetComponent<Canvas>().enabled);

            Press(Key.Enter, Key.Space);                        // the potion
            Assert.True(Shows("Acheter combien de fois ?"));
            Press(Key.Digit2, Key.Space);
            Assert.True(Shows("Vous allez acheter 2 Potion pour 40 Kimas, proceder ?"));
            Press(Key.Space);
            // Two potions for 40 gives 20 each: 250 − 40 = 210, and the stack goes from 3 to 5.
            Assert.Equal(210, Globals.kimas);
            Assert.True(Wait(() => Item(Potion).qty == 5));
            Assert.Equal("+2 Potion", Chat.Log.Last());

            Press(Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.Space);  // Casque de cuir
            Assert.True(Shows("Vous allez acheter 1 Casque de cuir pour 40 Kimas, proceder ?"));
            Press(Key.Space);
            Assert.True(Wait(() => Gear.Find(104) != null));
            // The helmet (gear 104) costs 40, so 210 − 40 = 170.
            Assert.Equal(170, Globals.kimas);

            Press(Key.Escape, Key.RightArrow, Key.Space);        // Vendre, the potions
            Assert.True(Shows("/ShopMenu/Shop/Text: Potion (x5)"));
            Press(Key.Space, Key.Digit2, Key.Space, Key.Space);
            // Selling 2 potions pays 10 each: 170 + 20 = 190, and 5 potions become 3.
            Assert.Equal(190, Globals.kimas);
            Assert.True(Wait(() => Item(Potion).qty == 3));
            Press(Key.DownArrow, Key.DownArrow, Key.Space);      // a stack of one: no count
            Assert.True(Shows("Vous allez vendre 1 Caisse pour 25 Kimas, proceder ?"));
            Press(Key.Space);
            // 190 + 25 = 215, and the single crate leaves the bag.
            Assert.Equal(215, Globals.kimas);
            Assert.True(Wait(() => Item(Caisse) == null));

            Press(Key.Escape, Key.Escape);
            Assert.False(MenuShop.Open);
            Assert.False(MainMenu.Open);
            Play.Run(0.4f);
            // Closing both windows puts the camera back to zero and shows the canvas again.
            Assert.Equal(Vector2.zero, MainCamera.Shift);
            Assert.True(GameObject.Find("/UI/Canvas").GetComponent<Canvas>().enabled);
        }

        [Fact]
        public void WithNoServerTheShopSaysSo()
        {
            using var game = InWorld();
            // The server stops after the bag and gear have loaded, so only the shop's fetch fails.
            game.Server.Stop();
            Face(21.5f);
            Press(Key.Space, Key.Space);
            Assert.True(Wait(() => Shows("/ShopMenu/Shop/Text: Impossible de joindre la boutique.")));
        }

        [Fact]
        public void TheInnkeeperRentsARoomForItsPrice()
        {
            using var game = InWorld(kimas: 5);
            Globals.currentHP = 20;
            Globals.currentMP = 3;
            Face(25.5f);
            Press(Key.Space);
            Assert.True(MenuInn.Busy);
            // With 5 kimas, the 20-kimas night is refused and neither money nor HP change.
            Assert.True(Shows("Une nuit coute 20 Kimas. Voulez-vous vous reposer ?"));
            Press(Key.Space);
            Assert.True(Shows("Vous n'avez pas assez de Kimas pour une nuit."));
            Assert.Equal(5, Globals.kimas);
            Assert.Equal(20, Globals.currentHP);
            Press(Key.Space);

            Press(Key.Escape, Key.Space);                        // no answer while another window is open
            Assert.False(MatchPrompt.Open);
            Press(Key.Escape, Key.Escape);
            // At 0 HP, speaking to the innkeeper gives no prompt.
            Globals.currentHP = 0;                               // nor while he is down
            Play.Run(0.1f);
            Press(Key.Space);
            Assert.False(MatchPrompt.Open);

            Globals.currentHP = 20;
            Globals.kimas = 100;
            Play.Run(0.1f);
            Press(Key.Space, Key.Space);
            // 100 − 20 = 80; HP and MP are refilled and the saved x is set before the reload.
            Assert.Equal(80, Globals.kimas);
            Assert.Equal(Globals.maxHP, Globals.currentHP);
            Assert.Equal(Globals.maxMP, Globals.currentMP);
            Assert.Equal(34.5f, Globals.g_pos_x_save);
            Assert.True(Loading.open || Globals.preventEverything);
            // After the reload the player stands at the saved position (34.5, −10.5).
            Assert.True(Wait(() => GameObject.Find("/Player") != null && Player.position == new Vector3(34.5f, -10.5f, 0f)));
        }

        // ---------- the rules ----------

        [Fact]
        public void JeterRefusesKeyItemsAndConserverKeeps()
        {
            using var game = InWorld();
            Press(Key.Escape, Key.Space, Key.LeftArrow, Key.LeftArrow, Key.Space, Key.DownArrow, Key.DownArrow);
            Heard();
            Press(Key.Space);                                    // the key
            // The key item cannot be dropped: only the error sound, and no confirmation.
            Assert.Equal("error", Heard());
            Assert.False(Shows("Jeter cet objet ?"));
            Press(Key.UpArrow, Key.Space, Key.RightArrow, Key.RightArrow, Key.Space);   // Plume, Conserver
            Play.Run(0.3f);
            // Conserver cancels, so Plume stays at 5.
            Assert.Equal(5, Item(Plume).qty);
            Press(Key.Space, Key.DownArrow, Key.Space, Key.RightArrow, Key.Space);      // Plume, Jeter tout
            Assert.True(Wait(() => Item(Plume) == null));
            // Jeter tout removed all the Plume while the key stayed.
            Assert.NotNull(Item(Key_));
        }

        [Fact]
        public void ShopRefusesTooDearBagFullOwnedGearAndOverselling()
        {
            using var game = InWorld(kimas: 45);
            Face(21.5f);
            Press(Key.Space, Key.Space);
            Assert.True(Wait(() => Shows("/ShopMenu/Shop/Text: Anneau de sagesse")));
            // With 45 kimas, three potions at 20 each (60) are refused, and the count prompt
            // stays.
            Press(Key.Enter, Key.Space, Key.Digit3, Key.Space);  // 3 potions for 60
            Assert.True(Shows("Acheter combien de fois ?"));
            Assert.Equal("error", Heard().Split(',').Last());
            // A count of 0 is refused like one that is too large.
            Press(Key.Backspace, Key.Digit0, Key.Space);         // "0" is no count
            Assert.True(Shows("Acheter combien de fois ?"));
            Press(Key.Escape, Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.Space);   // owned Epée courte
            Assert.Equal("error", Heard().Split(',').Last());
            Assert.False(Shows("Vous allez acheter"));
            Press(Key.DownArrow, Key.Space);                     // Epée longue, 150: too dear
            Assert.Equal("error", Heard().Split(',').Last());

            // The bag is padded locally to 50 stacks and has no Plume left to add to, so buying
            // one Plume reports "Sac plein." and keeps the 45 kimas.
            Inventory.Bag.Remove(Item(Plume));                   // a full bag with no Plume stack
            for (int i = Inventory.Bag.Count; i < 50; i++) Inventory.Bag.Add(new ItemSlot { slot = 100 + i, id = 90 + i, qty = 1 });
            Press(Key.UpArrow, Key.UpArrow, Key.UpArrow, Key.Space, Key.Digit1, Key.Space, Key.Space);   // one Plume
            Assert.Equal("Sac plein.", Chat.Log.Last());
            Assert.Equal(45, Globals.kimas);
            // Reloading from the server brings the bag back to four stacks, since the padding was
            // only local.
            Inventory.Refresh();
            Assert.True(Wait(() => Inventory.Bag.Count == 4));

            Press(Key.Escape, Key.RightArrow, Key.Space, Key.Space, Key.Digit4, Key.Space);   // 4 potions of 3
            // Selling 4 from a stack of 3 is refused and nothing is paid.
            Assert.True(Shows("Vendre combien de fois ?"));
            Assert.Equal("error", Heard().Split(',').Last());
            Assert.Equal(45, Globals.kimas);
        }

        [Fact]
        public void UsingAndDroppingKeepTheRules()
        {
            using var game = InWorld();
            Globals.currentHP = Globals.maxHP - 10;
            Inventory.UseBagSlot(Item(Potion).slot);
            // maxHP − 10 plus 30 is capped at maxHP.
            Assert.Equal(Globals.maxHP, Globals.currentHP);      // never above the maximum
            Assert.True(Wait(() => Item(Potion).qty == 2));
            // Plume has no use, and the key is not dropped by a count of 0; only the Plume drop (5
            // to 3) takes effect.
            Inventory.UseBagSlot(Item(Plume).slot);              // nothing to use
            Inventory.Drop(Item(Key_).slot, 0);                  // a key item stays
            Inventory.Drop(Item(Plume).slot, 2);
            Assert.True(Wait(() => Item(Plume).qty == 3));
            Assert.NotNull(Item(Key_));
            Inventory.Drop(Item(Potion).slot, 0);
            Assert.True(Wait(() => Item(Potion) == null));
        }

        [Fact]
        public void GearAddsUpWhatIsWornAndLocksHighLevels()
        {
            using var game = InWorld(level: 1);
            Gear.Add(104);
            Assert.True(Wait(() => Gear.Find(104) != null));
            Gear.Equip(101);
            Gear.Equip(104);
            // Taking off the weapon below leaves (0, 2, 0), so the weapon gives attack 4 and luck
            // 1, and the helmet gives defence 2.
            Assert.Equal((4, 2, 1, 1), (Globals.gear_atk, Globals.gear_def, Globals.gear_luck, Globals.gear_vit));
            Gear.Unequip("weapon");
            Assert.Equal((0, 2, 0), (Globals.gear_atk, Globals.gear_def, Globals.gear_luck));
            Gear.Equip(101);
            Gear.Refresh();
            Play.Run(0.5f);
            // The totals still hold after a refresh from the server.
            Assert.Equal((4, 2), (Globals.gear_atk, Globals.gear_def));

            // The stat preview with the axe highlighted, then the level lock.
            Press(Key.Escape, Key.DownArrow, Key.Space, Key.Space, Key.DownArrow, Key.DownArrow);
            string screen = Play.Screen;
            // With the axe highlighted, the preview rows show 12 next to Arrow0 and −2 next to
            // Arrow4.
            Assert.Contains("/MainMenu/Equipements/Arrow0 [menu_equiparr_1]\n/MainMenu/Equipements/Text: 12", screen);
            Assert.Contains("/MainMenu/Equipements/Arrow4 [menu_equiparr_0]\n/MainMenu/Equipements/Text: -2", screen);
            Heard();
            Press(Key.Space);
            // At level 1 the axe is refused, and attack stays 4.
            Assert.Equal("error", Heard());
            Assert.Equal(4, Globals.gear_atk);
        }
    }
}
