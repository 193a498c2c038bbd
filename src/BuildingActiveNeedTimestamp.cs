/*
 * Identifies one building's active-need consumption event by building, item type and category, and
 * saves the building only as its uid. Deserialise just stores that uid; OnPostDeserialise must run
 * afterwards, once entities exist, to look the building up again.
 */
using System;

public class BuildingActiveNeedTimestamp: ISerialisable
{
    public Building building;
    public ItemID itemTypeId = ItemID._NONE;
    public Item.Category category;

    /// <summary>
    /// Building uid read by Deserialise and held until OnPostDeserialise resolves it.
    /// </summary>
    private Int32 ppBuildingUId;

    public void OnPostDeserialise()
    {
        building = Game.instance.GetEntityByUId<Building>(ppBuildingUId);
    }

    public override string ToString()
    {
        return "BuildingActiveNeedTimestamp[" + category + "], building:" + building;
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(building.uid, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(category, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out ppBuildingUId, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out category, buffer, offset);

        return offset;
    }
}
