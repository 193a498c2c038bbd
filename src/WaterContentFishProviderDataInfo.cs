/*
 * Holds the settings of a fish-providing production component and converts them to and from bytes.
 * The settings are a shallow or deep location, the generated item stacks, a tick count and a floor
 * offset. Serialise and Deserialise walk the fields in the same order, then pass the advanced
 * offset to the base class, so the base data follows these fields in the buffer.
 */
using System.Collections.Generic;

public class WaterContentFishProviderDataInfo : BuildingProductionDataInfo
{
    public enum LocationType
    {
        Shallow,
        Deep
    }

    public WaterContentFishProviderDataInfo.LocationType locationType;
    public List<ItemStack> resourcesGenerated;
    public int processTicks;
    public FloorIntVector2 processOffset;
    public WaterContentFishProviderDataInfo() : base()
    {
        typeId = EntityDataComponent.TypeID.WaterContent_Fish_Provider;
    }
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.locationType, buffer, offset);
        offset = DataEncoder.EncodeList<ItemStack>(this.resourcesGenerated, buffer, offset);
        offset = DataEncoder.Encode(this.processTicks, buffer, offset);
        offset = DataEncoder.Encode(this.processOffset, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset)
    {
        // Bundles older than version 1300 hold no location type, so this read is skipped. The
        // field then keeps its default of Shallow, and the remaining fields are read from the
        // current offset.
        if (SaveGameManager.currentDeserialiseBundleVersion >= 1300)
        {
            offset = DataEncoder.Decode(out this.locationType, buffer, offset);
        }
        offset = DataEncoder.DecodeList<ItemStack>(out this.resourcesGenerated, buffer, offset);
        offset = DataEncoder.Decode(out this.processTicks, buffer, offset);
        offset = DataEncoder.Decode(out this.processOffset, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
