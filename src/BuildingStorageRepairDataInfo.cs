/// <summary>
/// Repair storage component that sets its type id and the Repair storage type.
/// </summary>
public class BuildingStorageRepairDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageRepairDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Repair;
        storageType = EntityStorageData.StorageType.Repair;
    }
}
