/*
 * Record of where an item type was sent: the destination building's uid, the uids of the entities
 * along the route, and the export timestamp. The fields are written and read in the same order.
 */
using System.Collections.Generic;

public class ItemDestinationHistory : ISerialisable
{
    public ItemID itemTypeId;
    public int destinationBuildingUId;
    public List<int> routeEntityUIds = new List<int>();
    public int exportTimestamp;

    public override string ToString()
    {
        return "ItemDestinationHistory - " + itemTypeId.ToName();
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(destinationBuildingUId, buffer, offset);
        // The route is saved as one list, and Deserialise replaces the initial empty list with the
        // decoded one.
        offset = DataEncoder.Encode(routeEntityUIds, buffer, offset);
        offset = DataEncoder.Encode(exportTimestamp, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);

        offset = DataEncoder.Decode(out destinationBuildingUId, buffer, offset);
        offset = DataEncoder.Decode(out routeEntityUIds, buffer, offset);
        offset = DataEncoder.Decode(out exportTimestamp, buffer, offset);
        return offset;
    }
}
