using System.Globalization;
using UnityEngine;

public class Functions : MonoBehaviour
{
	public static int AddXp;
	public static int AddMoney;

	//culture-invariant, so a decimal is always written with a dot
	public static string Num(float value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	//culture-invariant; a comma is accepted as the decimal separator as well as a dot
	public static float ParseNum(string text)
	{
		if (string.IsNullOrEmpty(text)) return 0f;
		float d;
		// A string that fails to parse leaves d at 0, so bad input reads as zero, like empty
		// input.
		float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		return d;
	}
}
