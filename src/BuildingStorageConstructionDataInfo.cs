/// <summary>
/// Construction storage component; its constructor sets the type id and the Construction storage
/// type.
/// </summary>
public class BuildingStorageConstructionDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageConstructionDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Construction;
        storageType = EntityStorageData.StorageType.Construction;
    }
}
