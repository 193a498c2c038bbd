/// <summary>
/// Trade ship purchase storage component; it sets its type id and the matching storage type.
/// </summary>
public class BuildingStorageTradeShipPurchaseDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageTradeShipPurchaseDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Trade_Ship_Purchase;
        storageType = EntityStorageData.StorageType.Trade_Ship_Purchase;
    }
}
