/// <summary>
/// Trade terminal settings built on entity storage data: ship timing values, a cap on sales per
/// visit, and a floor coordinate, rotation and offset. Serialise writes all eight fields and then
/// the base storage data. Deserialise always reads the four timing floats. It reads
/// maxSalesPerVisit only for bundle 213 or later, and the three floor fields only for bundle 1053
/// or later. In older bundles those fields stay at their default values, and the base data is read
/// from wherever decoding stopped.
/// </summary>
public class BuildingTradeTerminalDataInfo : EntityStorageDataInfo
{
    public float shipInterval;
    public float shipLandingDuration;
    public float shipDepartDuration;
    public float minShipDockDuration;
    public int maxSalesPerVisit;
    public FloorIntVector2 floorCoord;
    public FloorIntVector2 floorRotation;
    public FloorVector2 floorCoordOffset;
    
    public BuildingTradeTerminalDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Trade_Terminal;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(shipInterval, buffer, offset);
        offset = DataEncoder.Encode(shipLandingDuration, buffer, offset);
        offset = DataEncoder.Encode(shipDepartDuration, buffer, offset);
        offset = DataEncoder.Encode(minShipDockDuration, buffer, offset);
        offset = DataEncoder.Encode(maxSalesPerVisit, buffer, offset);
        offset = DataEncoder.Encode(floorCoord, buffer, offset);
        offset = DataEncoder.Encode(floorRotation, buffer, offset);
        offset = DataEncoder.Encode(floorCoordOffset, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out shipInterval, buffer, offset);
        offset = DataEncoder.Decode(out shipLandingDuration, buffer, offset);
        offset = DataEncoder.Decode(out shipDepartDuration, buffer, offset);
        offset = DataEncoder.Decode(out minShipDockDuration, buffer, offset);

        if (Game.instance.currentBundleVersion >= 213)
        {
            offset = DataEncoder.Decode(out maxSalesPerVisit, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1053)
        {
            offset = DataEncoder.Decode(out floorCoord, buffer, offset);
            offset = DataEncoder.Decode(out floorRotation, buffer, offset);
            offset = DataEncoder.Decode(out floorCoordOffset, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
