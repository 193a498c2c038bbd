/// <summary>
/// Holds one mod entry whose kind is not found, version upgrade or version downgrade, along with
/// the mod's type, id, name, and old and new versions.
/// </summary>
public class ModLoadGameEntry
{
	public enum EntryType
	{
		NotFound,
		VersionUpgrade,
		VersionDowngrade
	}

	public ModLoadGameEntry.EntryType entryType;

	public ModEntry.Type modType;

	public string id;

	public string name;

	public string oldVersion;

	public string newVersion;
}
