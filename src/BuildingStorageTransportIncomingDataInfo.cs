/// <summary>
/// Incoming transport storage component; it sets its type id and the Transport_Incoming storage
/// type.
/// </summary>
public class BuildingStorageTransportIncomingDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageTransportIncomingDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Transport_Incoming;
        storageType = EntityStorageData.StorageType.Transport_Incoming;
    }
}
