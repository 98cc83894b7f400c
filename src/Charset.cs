using System.Collections.Generic;
using UnityEngine;

public static class Charset
{
	// Walk frames of the charsets.
	public const int Step1 = 0;
	public const int Stand = 1;
	public const int Step2 = 2;

	// Attack frames of the weapon charsets.
	public const int AttackFrames = 9;
	public const float AttackFrameTime = 0.0324f;

	// The hitbox lasts 5 of the 9 frames...
	public const int AttackHitboxFrames = 5;
	// ...and the blade swaps hand at frame 7 of the swing.
	public const int AttackPartSwitch = 7;

	// The weapon's attack pose is pushed along the facing: left and right for
	// the sides, down only for down.
	static readonly Vector3[] attackWeaponOffset =
	{
		new Vector3(0f, 0f, 0f),        // up
		new Vector3(0.2f, 0f, 0f),      // right
		new Vector3(0f, -0.25f, 0f),    // down
		new Vector3(-0.2f, 0f, 0f),     // left
	};

	// Where the hitbox sits relative to the body, per facing.
	static readonly Vector3[] attackHitboxOffset =
	{
		new Vector3(0f, -0.18f, 0f),    // up
		new Vector3(0.57f, -0.6f, 0f),  // right
		new Vector3(0f, -1.33f, 0f),    // down
		new Vector3(-0.57f, -0.6f, 0f), // left
	};

	public static Vector3 AttackWeaponOffset(string dir)
	{
		// Index follows Dir, so the arrays must stay in up, right, down, left order.
		return attackWeaponOffset[Dir(dir)];
	}

	public static Vector3 AttackHitboxOffset(string dir)
	{
		return attackHitboxOffset[Dir(dir)];
	}

	// Which hand the blade is in at this attack frame (0 first part, 1 second
	// part). Two frames per attack instead of nine.
	public static int AttackPart(string dir, int attackFrame)
	{
		// Frames 0 to 6 give part 0 and frames 7 and up part 1, so right at frame 8 is cell 1 * 3
		// + 1 = 4.
		return Part(dir, attackFrame < AttackPartSwitch ? 0 : 1);
	}

	/// <summary>
	/// Anything that is not up, right or left counts as down, including null.
	/// </summary>
	public static int Dir(string dir)
	{
		if (dir == "up") return 0;
		if (dir == "right") return 1;
		if (dir == "left") return 3;
		return 2; // down
	}

	public static bool IsDir(string dir)
	{
		return dir == "up" || dir == "right" || dir == "down" || dir == "left";
	}

	public static int Part(string dir, int frame)
	{
		// Three walk cells per direction: left Stand is 3 * 3 + 1 = 10.
		return Dir(dir) * 3 + frame;
	}

	// A hat is a layer on the head's renderer, using the same frame cells as
	// the charset. Hat 0 is the bare look; hat N is loaded from Charsets/hat/N.
	static readonly Dictionary<int, Sprite[]> hats = new Dictionary<int, Sprite[]>();

	static Sprite[] Hats(int number)
	{
		Sprite[] sheet;
		// A missing sheet is cached as well, so Resources is asked only once per number.
		if (hats.TryGetValue(number, out sheet))
			return sheet;
		sheet = Resources.LoadAll<Sprite>("Charsets/hat/" + number);
		hats[number] = sheet;
		return sheet;
	}

	public static void Hat(Transform root, int hat, int part)
	{
		if (root == null)
			return;
		Transform head = root.Find("Head");
		if (head == null)
			return;
		SpriteRenderer hatLayer = head.GetComponent<SpriteRenderer>();
		if (hatLayer == null)
			return;
		Sprite[] sheet = hat > 0 ? Hats(hat) : null;
		// An unknown number, hat 0 or a frame past the sheet hides the layer rather than keeping
		// the old sprite.
		if (sheet == null || part < 0 || part >= sheet.Length)
		{
			hatLayer.enabled = false;
			return;
		}
		hatLayer.enabled = true;
		hatLayer.sprite = sheet[part];
	}

	// Walk frame of the weapon sheet: 15 cells per direction, walk frames
	// after the 12 attack cells.
	public static int WeaponWalk(string dir, int frame)
	{
		// Left Step2 is 3 * 15 + 12 + 2 = 59.
		return Dir(dir) * 15 + 12 + frame;
	}

	// Attack frame of the weapon sheet, at the start of each direction's cells.
	public static int WeaponAttack(string dir, int frame)
	{
		return Dir(dir) * 15 + frame;
	}
}
