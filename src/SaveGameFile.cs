/// <summary>
/// Plain record of one save file: its save type, folder, file name and timestamp.
/// </summary>
public class SaveGameFile
{
	public SaveGame.Type type;
	public string folder;
	public string filename;
	public System.DateTime timestamp;
	public SaveGameFile() { }
}
