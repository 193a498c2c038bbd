/*
 * Describes one active need as a serialisable record: whether it is new, the item category or
 * specific item it uses, its energy potential, its consumption time and its requirements. The
 * write and read methods walk the same field order. Older bundles lack some fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingActiveNeedInfo : ISerialisable
{
    public bool isNew;
    public Item.Category itemCategory;
    /// <summary>
    /// ItemID._NONE is the value left when a bundle older than 135 skips this field.
    /// </summary>
    public ItemID itemTypeId = ItemID._NONE;
    public float energyPotential;
    public float consumptionTime;
    public List<Requirement> requirements = new List<Requirement>();

    public int Serialise(byte[] buffer, int offset)
    {
        // All six fields are always written, so data written here needs a bundle version of 135 or
        // above to read back correctly.
        offset = DataEncoder.Encode(isNew, buffer, offset);
        offset = DataEncoder.Encode(itemCategory, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(energyPotential, buffer, offset);
        offset = DataEncoder.Encode(consumptionTime, buffer, offset);

        offset = DataEncoder.EncodeList<Requirement>(requirements, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        // Below version 76, isNew is not in the data and stays false.
        if (Game.instance.currentBundleVersion >= 76)
            offset = DataEncoder.Decode(out isNew, buffer, offset);

        offset = DataEncoder.Decode(out itemCategory, buffer, offset);

        // The fields stay in one sequence. For example, a version-100 bundle reads isNew, then
        // category, then skips itemTypeId.
        if (Game.instance.currentBundleVersion >= 135)
            offset = DataEncoder.Decode(out itemTypeId, buffer, offset);

        offset = DataEncoder.Decode(out energyPotential, buffer, offset);
        offset = DataEncoder.Decode(out consumptionTime, buffer, offset);

        offset = DataEncoder.DecodeList<Requirement>(out requirements, buffer, offset);

        return offset;
    }
}
