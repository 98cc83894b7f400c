/*
 * Holds the player's game-wide state as public static fields, so any script can read or change it
 * without holding a Globals instance. The fields fall into groups: version and network identity,
 * experience and level, appearance, current map position and health, base and gear stats, the last
 * save point, and flags that block menus, movement, attacks, items and chat. Nothing in this class
 * changes these values; other scripts set and read them. RevivalPoint, ShopKeeper and Innkeeper
 * all read alive.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;
using System;

public class Globals : MonoBehaviour
{
	public Globals() { }

	//Version
	[SerializeField]
	public static string classicVersion = "1.0.1";
	[SerializeField]
	public static string rebornVersion = "0.0.0";

	//Character first load
	[SerializeField]
	public static bool characterFirstLoad = false;

	//Debug mode
	[SerializeField]
	public static bool debug = false;

	//Network global
	[SerializeField]
	public static int netVersion = 2;
	[SerializeField]
	public static string uid = "YOUR_UID_HERE";
	[SerializeField]
	public static string nickname = "?????";
	[SerializeField]
	public static int exp = 0;
	[SerializeField]
	public static int requiredExp = 0;
	[SerializeField]
	public static int level = 1;
	[SerializeField]
	public static int kimas = 0;

	//Skin global
	[SerializeField]
	public static int skin_sex = 1;
	[SerializeField]
	public static int skin_head = 1;
	[SerializeField]
	public static int skin_hairstyle = 1;
	[SerializeField]
	public static int skin_body = 1;
	[SerializeField]
	public static int skin_weapon = 1;
	[SerializeField]
	public static string race = "Humain-Femme";
	[SerializeField]
	public static string classe = "Guerrier";


	//Current position and state
	[SerializeField]
	public static string g_map = "";
	[SerializeField]
	public static float g_pos_x = 28f;
	[SerializeField]
	public static float g_pos_y = -25f;
	[SerializeField]
	public static string g_pos_dir = "down";
	[SerializeField]
	public static int currentHP = 42;
	[SerializeField]
	public static int maxHP = 42;
	[SerializeField]
	public static int currentMP = 38;
	[SerializeField]
	public static int maxMP = 38;
	/// <summary>
	/// While this is false, RevivalPoint shows and animates its portal and revives the player on
	/// contact. ShopKeeper.TryUse and Innkeeper.TryUse return false, so nobody can trade or rent a
	/// bed.
	/// </summary>
	[SerializeField]
	public static bool alive = true;

	//Stat
	[SerializeField]
	public static int stat_atk = 25;
	[SerializeField]
	public static int stat_def = 25;
	[SerializeField]
	public static int stat_mag = 25;
	[SerializeField]
	public static int stat_esp = 25;
	[SerializeField]
	public static int stat_luck = 25;
	[SerializeField]
	public static int stat_vit = 25;
	[SerializeField]
	public static int stat_points = 0;

	//Gear stat
	[SerializeField]
	public static int gear_atk = 0;
	[SerializeField]
	public static int gear_def = 0;
	[SerializeField]
	public static int gear_mag = 0;
	[SerializeField]
	public static int gear_esp = 0;
	[SerializeField]
	public static int gear_luck = 0;
	[SerializeField]
	public static int gear_vit = 0;

	//All save point
	[SerializeField]
	public static string g_map_save = "";
	[SerializeField]
	public static float g_pos_x_save = 0f;
	[SerializeField]
	public static float g_pos_y_save = 0f;
	[SerializeField]
	public static string g_pos_dir_save = "";

	//SCENES
	[SerializeField]
	public static int loadingScreen = 1;

	//Movement blocker
	[SerializeField]
	public static bool canOpenMenu = true;
	[SerializeField]
	public static bool canMove = true;
	[SerializeField]
	public static bool canAttack = true;
	[SerializeField]
	public static bool canUseItem = true;
	/// <summary>
	/// Unlike the other action flags, this one starts false.
	/// </summary>
	[SerializeField]
	public static bool canChat = false;
	[SerializeField]
	public static bool preventEverything = false;


}
