/*
 * Holds a trade terminal's ship timing, its sales limit and a floor placement as a storage data
 * component. Serialise writes the five timing and limit values, then the three placement values,
 * then the base storage data, and Deserialise reads them back in exactly that sequence. Any field
 * added to one method must go in the same position in the other.
 */
using UnityEngine;

public class BuildingAlliedTradeTerminalDataInfo : EntityStorageDataInfo
{
    public float shipInterval;
    public float shipLandingDuration;
    public float shipDepartDuration;
    public float minShipDockDuration;
    public int maxSalesPerVisit;

    /// <summary>
    /// These three placement fields are serialised after the timing values and before the base
    /// data.
    /// </summary>
    public FloorIntVector2 floorCoord;
    public FloorIntVector2 floorRotation;
    public FloorVector2 floorCoordOffset;

    public BuildingAlliedTradeTerminalDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Allied_Trade_Terminal;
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

        // The base data comes last and its returned offset is returned directly, so it marks the
        // end of everything this component wrote.
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out shipInterval, buffer, offset);
        offset = DataEncoder.Decode(out shipLandingDuration, buffer, offset);
        offset = DataEncoder.Decode(out shipDepartDuration, buffer, offset);
        offset = DataEncoder.Decode(out minShipDockDuration, buffer, offset);
        offset = DataEncoder.Decode(out maxSalesPerVisit, buffer, offset);

        offset = DataEncoder.Decode(out floorCoord, buffer, offset);
        offset = DataEncoder.Decode(out floorRotation, buffer, offset);
        offset = DataEncoder.Decode(out floorCoordOffset, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
