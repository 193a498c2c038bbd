/*
 * Storage settings shared by every building storage variant: storehouse and rules flags, a default
 * mode and starting items. These are serialised ahead of the base storage data and read back in
 * the same order. Subclasses only change the type ids.
 */
using System.Collections.Generic;

public class BuildingStorageDataInfo : EntityStorageDataInfo
{
    public bool isStorehouse;
    public bool isAllowedRules;
    public BuildingStorageData.DefaultMode defaultMode;
    /// <summary>
    /// Begins empty, so a storage with no configured items decodes and encodes an empty list.
    /// </summary>
    public List<ItemStack> startingItems = new List<ItemStack>();

    public BuildingStorageDataInfo()
    {
        // The base constructor runs first, so each subclass's own typeId assignment overrides this
        // value.
        typeId = EntityDataComponent.TypeID.Building_Storage;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(isStorehouse, buffer, offset);
        offset = DataEncoder.Encode(isAllowedRules, buffer, offset);
        offset = DataEncoder.Encode(defaultMode, buffer, offset);
        offset = DataEncoder.EncodeList(startingItems, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out isStorehouse, buffer, offset);
        offset = DataEncoder.Decode(out isAllowedRules, buffer, offset);
        offset = DataEncoder.Decode(out defaultMode, buffer, offset);
        offset = DataEncoder.DecodeList(out startingItems, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
