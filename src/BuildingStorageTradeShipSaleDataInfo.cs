/// <summary>
/// Trade ship sale storage component; it sets its type id and the matching storage type.
/// </summary>
public class BuildingStorageTradeShipSaleDataInfo : BuildingStorageDataInfo
{
    public BuildingStorageTradeShipSaleDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Storage_Trade_Ship_Sale;
        storageType = EntityStorageData.StorageType.Trade_Ship_Sale;
    }
}
