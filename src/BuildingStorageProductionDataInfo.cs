/// <summary>
/// Production storage component that sets its type id and the Production storage type.
/// </summary>
public class BuildingStorageProductionDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageProductionDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Production;
        storageType = EntityStorageData.StorageType.Production;
    }
}
