/// <summary>
/// Harbour expedition storage component; it sets its type id and the Harbour_Expedition storage
/// type.
/// </summary>
public class BuildingStorageHarbourExpeditionDataInfo : BuildingStorageDataInfo
{
	public BuildingStorageHarbourExpeditionDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Building_Storage_Harbour_Expedition;
		storageType = EntityStorageData.StorageType.Harbour_Expedition;
	}
}
