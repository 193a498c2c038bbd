using System;
using System.Globalization;
using System.IO;
using System.Text;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Helpers for the game's text markup. Names in game text are wrapped in short tags, for
/// example &lt;bd&gt;Harbour&lt;/bd&gt; for a building, &lt;it&gt; for an item, &lt;res&gt; for a
/// research and &lt;nr&gt; for a natural resource; ParseGameText turns them into rich text.
/// </summary>
public static class StringExt
{
	private static readonly string[] gameTags = new string[] { "bd", "it", "res", "nr" };

	public static string ParseGameText(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		for (int i = 0; i < gameTags.Length; i++)
		{
			text = text.Replace("<" + gameTags[i] + ">", "<b>").Replace("</" + gameTags[i] + ">", "</b>");
		}
		return text;
	}

	public static string ToNaturalResource(this string name)
	{
		return "<nr>" + name + "</nr>";
	}

	public static string ToItemName(this string name)
	{
		return "<it>" + name + "</it>";
	}

	public static string ToItemCategoryName(this string name)
	{
		return "<it>" + name + "</it>";
	}

	public static string ToMiscCategory(this string name)
	{
		return "<it>" + name + "</it>";
	}

	public static string ToAnimal(this string name)
	{
		return "<nr>" + name + "</nr>";
	}

	public static string ToTechResearch(this string name)
	{
		return "<res>" + name + "</res>";
	}

	public static string ToBuildingInstance(this string name)
	{
		return "<bd>" + name + "</bd>";
	}

	/// <summary>
	/// A key name as shown in hints, e.g. "[Ctrl]" in bold.
	/// </summary>
	public static string ToHotkey(this string key)
	{
		return "<b>[" + key + "]</b>";
	}

	/// <summary>
	/// A mouse action as shown in hints, in bold.
	/// </summary>
	public static string ToHotmouse(this string action)
	{
		return "<b>" + action + "</b>";
	}

	/// <summary>
	/// A cash amount, in red when it cannot be afforded.
	/// </summary>
	public static string ToCashMoney(this string amount, bool canAfford = true)
	{
		return canAfford ? amount : "<color=#FF4040>" + amount + "</color>";
	}

	public static string FormatString(this string format, params object[] args)
	{
		return string.Format(format, args);
	}

	/// <summary>
	/// The translation of a localisation term (empty when the term is missing).
	/// </summary>
	public static string Loc(this string term)
	{
		return LocalizationManager.GetTranslation(term);
	}

	public static string Translate(this string term)
	{
		return LocalizationManager.GetTranslation(term);
	}

	/// <summary>
	/// The translation of a term used as a format, filled with the arguments.
	/// </summary>
	public static string Localize(this string term, params object[] args)
	{
		return string.Format(LocalizationManager.GetTranslation(term), args);
	}

	public static string ToFirstUpper(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		return char.ToUpper(text[0]) + text.Substring(1);
	}

	/// <summary>
	/// The text with every character that a file name may not hold removed.
	/// </summary>
	public static string ToFilename(this string text)
	{
		char[] invalidChars = Path.GetInvalidFileNameChars();
		var sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (Array.IndexOf(invalidChars, c) < 0 && c != '/' && c != '\\' && c != ':')
			{
				sb.Append(c);
			}
		}
		return sb.ToString().Trim();
	}

	/// <summary>
	/// The lower-case hex MD5 hash of the text's UTF-8 bytes.
	/// </summary>
	public static string MD5(this string text)
	{
		byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
		var sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// A colour from hex text "RRGGBB" or "RRGGBBAA", with or without a leading '#'; anything
	/// else gives white.
	/// </summary>
	public static Color ToColor(this string hex)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return Color.white;
		}
		hex = hex.Trim().TrimStart('#');
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
		{
			return Color.white;
		}
		if (hex.Length == 6)
		{
			value = (value << 8) | 0xFF;
		}
		return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
	}
}
