/// <summary>
/// Incoming production storage component; it sets its type id and the Production_Incoming storage
/// type.
/// </summary>
public class BuildingStorageProductionIncomingDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageProductionIncomingDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Production_Incoming;
        storageType = EntityStorageData.StorageType.Production_Incoming;
    }
}
