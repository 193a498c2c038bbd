/// <summary>
/// Plain record locating a scenario: file name, scenario type, timestamp, root directory and
/// published file id. ToString prints the type, name and directory.
/// </summary>
public class ScenarioFile
{
	public string filename = "";
	public ScenarioGame.Type type;
	public System.DateTime timestamp;
	public string rootDirectory;
	public ulong publishedFileId;

	public override string ToString()
	{
		return "ScenarioFile - type:" + type.ToString() + ", filename:" + filename + ", rootDirectory:" + rootDirectory;
	}

	public ScenarioFile() { }
}
