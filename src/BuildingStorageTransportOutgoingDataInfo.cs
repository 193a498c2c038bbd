/// <summary>
/// Outgoing transport storage component with its own type id that uses the plain Outgoing storage
/// type.
/// </summary>
public class BuildingStorageTransportOutgoingDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageTransportOutgoingDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Transport_Outgoing;
        storageType = EntityStorageData.StorageType.Outgoing;
    }
}
