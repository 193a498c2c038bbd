/// <summary>
/// Incoming construction storage component; it sets its type id and the Construction_Incoming
/// storage type.
/// </summary>
public class BuildingStorageConstructionIncomingDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageConstructionIncomingDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Construction_Incoming;
        storageType = EntityStorageData.StorageType.Construction_Incoming;
    }
}
