// Stand-in for the game's server: the shop's stock, and each player's bag, item bar and gear kept in memory per uid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		// One player's things: bag rows {slot, item id, count}, bar rows {position, item id} with their keys, gear ids.
		class Kit
		{
			public List<int[]> Bag = new List<int[]>();
			public List<(int pos, int id, string key)> Bar = new List<(int, int, string)>();
			public List<int> Owned = new List<int>(), Worn = new List<int>();
		}

		readonly Dictionary<string, Kit> kits = new Dictionary<string, Kit>();
		const int BagMax = 50;

		JsonObject Good(int id) { return Catalogue("items", id); }
		JsonObject Piece(int id) { return Catalogue("equips", id); }

		JsonObject Catalogue(string list, int id)
		{
			return Data["shop"][list].AsArray().Select(x => x.AsObject()).FirstOrDefault(x => (int)x["id"] == id);
		}

		// A player met for the first time starts with the data file's start goods and gear.
		Kit KitOf(string uid)
		{
			if (kits.TryGetValue(uid, out var k)) return k;
			kits[uid] = k = new Kit();
			foreach (var s in Data["shop"]["start"].AsArray()) Give(k, (int)s["id"], (int)s["qty"]);
			foreach (var g in Data["shop"]["start_gear"].AsArray()) k.Owned.Add((int)g);
			return k;
		}

		static int Num(Request r, string key) { return int.TryParse(r.Q.GetValueOrDefault(key), out var n) ? n : 0; }
		static string Fail() { return Json(new JsonObject { ["ok"] = 0 }); }

		static IEnumerable<int> Ids(Request r, string key)
		{
			return (r.Q.GetValueOrDefault(key) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => int.TryParse(s, out var n) ? n : 0);
		}

		// do=list&items=1,2&equips=3: the catalogue rows of those ids, in the order asked.
		[Route("/v2/shop.php")]
		string ShopList(Request r)
		{
			if (r.Q.GetValueOrDefault("do") != "list") return Fail();
			var items = new JsonArray();
			var equips = new JsonArray();
			foreach (var id in Ids(r, "items")) if (Good(id) is JsonObject g) items.Add(g.DeepClone());
			foreach (var id in Ids(r, "equips")) if (Piece(id) is JsonObject p) equips.Add(p.DeepClone());
			return Json(new JsonObject { ["ok"] = 1, ["items"] = items, ["equips"] = equips });
		}

		// do=list | give&id&n | use&slot | drop&slot&n (0: the stack) | reorder | bar&pos&id&key; answers the whole bag and bar.
		[Route("/v2/bag.php")]
		string BagRoute(Request r)
		{
			var uid = r.Q.GetValueOrDefault("uid");
			if (string.IsNullOrEmpty(uid)) return Fail();
			lock (this) {
				var k = KitOf(uid);
				var row = k.Bag.Find(s => s[0] == Num(r, "slot"));
				switch (r.Q.GetValueOrDefault("do")) {
					case "list": break;
					case "give":
						if (Good(Num(r, "id")) == null || Num(r, "n") < 1 || !Give(k, Num(r, "id"), Num(r, "n"))) return Fail();
						break;
					case "use":
						if (row == null || (int)Good(row[1])["consumable"] != 1) return Fail();
						Take(k, row, 1);
						break;
					case "drop":
						if (row == null || (int)Good(row[1])["keyitem"] == 1) return Fail();
						Take(k, row, Num(r, "n") < 1 ? row[2] : Num(r, "n"));
						break;
					case "reorder":
						k.Bag.Sort((a, b) => a[1].CompareTo(b[1]));
						for (int i = 0; i < k.Bag.Count; i++) k.Bag[i][0] = i + 1;
						break;
					case "bar":
						int pos = Num(r, "pos");
						var key = r.Q.GetValueOrDefault("key") ?? "";
						if (pos < 1 || pos > 15 || key == "" || Good(Num(r, "id")) == null) return Fail();
						// A position holds one item, and a key answers one position.
						k.Bar.RemoveAll(b => b.pos == pos || b.key == key);
						k.Bar.Add((pos, Num(r, "id"), key));
						k.Bar.Sort((a, b) => a.pos.CompareTo(b.pos));
						break;
					default: return Fail();
				}
				var bag = new JsonArray();
				foreach (var s in k.Bag.OrderBy(s => s[0])) {
					var o = Good(s[1]).DeepClone().AsObject();
					o["slot"] = s[0];
					o["qty"] = s[2];
					bag.Add(o);
				}
				var bar = new JsonArray();
				foreach (var b in k.Bar) bar.Add(new JsonObject { ["slot"] = b.pos, ["id"] = b.id, ["key"] = b.key });
				return Json(new JsonObject { ["ok"] = 1, ["bag"] = bag, ["bar"] = bar });
			}
		}

		// Onto the stack of that item, or into a new slot after the last one while the bag has room.
		static bool Give(Kit k, int id, int n)
		{
			var row = k.Bag.Find(s => s[1] == id);
			if (row != null) { row[2] += n; return true; }
			if (k.Bag.Count >= BagMax) return false;
			k.Bag.Add(new[] { k.Bag.Count == 0 ? 1 : k.Bag.Max(s => s[0]) + 1, id, n });
			return true;
		}

		static void Take(Kit k, int[] row, int n)
		{
			row[2] -= n;
			if (row[2] < 1) k.Bag.Remove(row);
		}

		// do=list | add&id (bought) | equip&id | unequip&slot; answers the pieces owned and those worn.
		[Route("/v2/equipment.php")]
		string EquipmentRoute(Request r)
		{
			var uid = r.Q.GetValueOrDefault("uid");
			if (string.IsNullOrEmpty(uid)) return Fail();
			lock (this) {
				var k = KitOf(uid);
				int id = Num(r, "id");
				switch (r.Q.GetValueOrDefault("do")) {
					case "list": break;
					case "add":
						if (Piece(id) == null || k.Owned.Contains(id)) return Fail();
						k.Owned.Add(id);
						break;
					case "equip":
						if (!k.Owned.Contains(id)) return Fail();
						// One piece a slot: what was worn there comes off.
						k.Worn.RemoveAll(w => (string)Piece(w)["slot"] == (string)Piece(id)["slot"]);
						k.Worn.Add(id);
						break;
					case "unequip":
						k.Worn.RemoveAll(w => (string)Piece(w)["slot"] == r.Q.GetValueOrDefault("slot"));
						break;
					default: return Fail();
				}
				var owned = new JsonArray();
				foreach (var o in k.Owned.OrderBy(x => x)) owned.Add(Piece(o).DeepClone());
				var worn = new JsonArray();
				foreach (var w in k.Worn) worn.Add(Piece(w).DeepClone());
				return Json(new JsonObject { ["ok"] = 1, ["owned"] = owned, ["worn"] = worn });
			}
		}
	}
}
