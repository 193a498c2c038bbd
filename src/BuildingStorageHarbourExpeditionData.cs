/// <summary>
/// Storage data type that adds nothing to BuildingStorageData, sharing all its behaviour.
/// </summary>
public class BuildingStorageHarbourExpeditionData : BuildingStorageData
{
	public BuildingStorageHarbourExpeditionData()
	{
	}
}
