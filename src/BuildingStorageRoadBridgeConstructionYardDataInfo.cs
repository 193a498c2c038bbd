/// <summary>
/// Road bridge construction yard storage component; it sets its type id and the storage type of the
/// same name.
/// </summary>
public class BuildingStorageRoadBridgeConstructionYardDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageRoadBridgeConstructionYardDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Road_Bridge_Construction_Yard;
        storageType = EntityStorageData.StorageType.Road_Bridge_Construction_Yard;
    }
}
