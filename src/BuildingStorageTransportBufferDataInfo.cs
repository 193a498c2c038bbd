/// <summary>
/// Transport buffer storage component; it sets its type id and the Transport_Buffer storage type.
/// </summary>
public class BuildingStorageTransportBufferDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageTransportBufferDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Transport_Buffer;
        storageType = EntityStorageData.StorageType.Transport_Buffer;
    }
}
