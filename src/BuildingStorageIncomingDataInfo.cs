/// <summary>
/// Incoming storage component that sets its type id and the Incoming storage type.
/// </summary>
public class BuildingStorageIncomingDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageIncomingDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Incoming;
        storageType = EntityStorageData.StorageType.Incoming;
    }
}
