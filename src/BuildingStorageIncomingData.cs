/// <summary>
/// Storage data type that adds nothing to BuildingStorageData, sharing all its behaviour.
/// </summary>
public class BuildingStorageIncomingData : BuildingStorageData
{
	public BuildingStorageIncomingData ()
	{
	}
}
