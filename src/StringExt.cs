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
}
