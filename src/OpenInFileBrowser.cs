using UnityEngine;

public static class OpenInFileBrowser
{
	/// <summary>
	/// No file browser is opened here; the path is logged for the user.
	/// </summary>
	public static void Open(string path)
	{
		Debug.Log("OpenInFileBrowser: " + path);
	}
}
