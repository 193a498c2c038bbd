/*
 * Builds a list entry from a decoded SaveGame by copying its header fields and giving the entry
 * its own new thumbnail texture instead of the SaveGame's.
 */
using UnityEngine;

public class SaveGameFileItem
{
	public SaveGame.Type type;
	public string filename;
	public int bundleVersion;
	public Texture2D thumbnail;
	public string name;
	public int gameTimestamp;
	public System.DateTime userTimestamp;
	public ScenarioData scenarioData;
	public bool hasLoadReplayAvailable;

	public static SaveGameFileItem CreateFromSaveGame(SaveGame.Type type, SaveGame saveGame)
	{
		// A load replay is reported as available whenever previousGameData.lastLoadGameData is
		// non-empty, so previousGameData must be non-null.
		SaveGameFileItem item = new SaveGameFileItem
		{
			type = type,
			filename = saveGame.filename,
			bundleVersion = saveGame.bundleVersion,
			name = saveGame.name,
			gameTimestamp = saveGame.gameTicks,
			userTimestamp = saveGame.userTimestamp,
			scenarioData = saveGame.scenarioData,
			hasLoadReplayAvailable = saveGame.previousGameData.lastLoadGameData.Length != 0
		};
		// The new texture has the source's size, the ARGB32 format and no mipmaps, and
		// saveGame.thumbnail must be non-null. If CopyTexture throws, the exception is only logged
		// and the item is still returned with the uncopied texture.
		item.thumbnail = new Texture2D(saveGame.thumbnail.width, saveGame.thumbnail.height, TextureFormat.ARGB32, false);
		try
		{
			Graphics.CopyTexture(saveGame.thumbnail, item.thumbnail);
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);
		}
		return item;
	}

	public override string ToString()
	{
		return "filename:" + filename + ", name:" + name;
	}

	public SaveGameFileItem() { }
}
