using UnityEngine;

/// <summary>
/// Colour helpers for the editor palettes.
/// </summary>
public static class ColorExt
{
	/// <summary>
	/// True when each of r, g and b lies between min's and max's (inclusive); alpha is ignored.
	/// </summary>
	public static bool IsBetween(this Color col, Color min, Color max)
	{
		return col.r >= min.r && col.r <= max.r
			&& col.g >= min.g && col.g <= max.g
			&& col.b >= min.b && col.b <= max.b;
	}

	/// <summary>
	/// Hex text "RRGGBB" of the colour, e.g. "FF8000".
	/// </summary>
	public static string ToHex(this Color col)
	{
		Color32 c = col;
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
	}
}
