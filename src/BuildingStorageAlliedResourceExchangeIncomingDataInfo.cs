/// <summary>
/// Storage component for incoming allied resource exchange; sets its type id and the matching
/// storage type.
/// </summary>
public class BuildingStorageAlliedResourceExchangeIncomingDataInfo : BuildingStorageDataInfo
{
	public BuildingStorageAlliedResourceExchangeIncomingDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Building_Storage_Allied_Resource_Exchange_Incoming;
		storageType = EntityStorageData.StorageType.Allied_Resource_Exchange_Incoming;
	}
}
