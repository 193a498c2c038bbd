/// <summary>
/// Special storage component with its own type id that shares the Incoming storage type.
/// </summary>
public class BuildingStorageSpecialDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageSpecialDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Special;
        storageType = EntityStorageData.StorageType.Incoming;
    }
}
