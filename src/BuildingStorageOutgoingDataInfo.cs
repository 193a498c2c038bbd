/// <summary>
/// Outgoing storage component that sets its type id and the Outgoing storage type.
/// </summary>
public class BuildingStorageOutgoingDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageOutgoingDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Outgoing;
        storageType = EntityStorageData.StorageType.Outgoing;
    }
}
