/// <summary>
/// Storage component for outgoing allied resource exchange; sets its type id and the matching
/// storage type.
/// </summary>
public class BuildingStorageAlliedResourceExchangeOutgoingDataInfo : BuildingStorageDataInfo
{
	public BuildingStorageAlliedResourceExchangeOutgoingDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Building_Storage_Allied_Resource_Exchange_Outgoing;
		storageType = EntityStorageData.StorageType.Allied_Resource_Exchange_Outgoing;
	}
}
