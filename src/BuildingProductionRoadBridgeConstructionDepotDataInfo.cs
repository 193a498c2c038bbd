/// <summary>
/// Production data for a road bridge construction depot that adds no fields of its own: it sets its
/// type id, and both Serialise and Deserialise pass straight through to the base class.
/// </summary>
public class BuildingProductionRoadBridgeConstructionDepotDataInfo : BuildingProductionDataInfo
{
    public BuildingProductionRoadBridgeConstructionDepotDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Production_Road_Bridge_Construction_Depot;
    }
    
    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
