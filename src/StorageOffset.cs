/// <summary>
/// Placement settings for one storage position: its grid coord and height, the centre and slot
/// offsets for item positions, a height offset, an optional restricted item type and the number of
/// item slots per shelf. The fields are saved in declaration order, and Deserialise reads them in
/// that order. For bundles below versions 127, 111 or 252, the height offset, restricted item type
/// and slot count respectively are absent from the stream and keep their defaults of 0, _NONE and
/// 4.
/// </summary>
public class StorageOffset : ISerialisable
{
    public FloorIntVector2 coord;
    public int height;

    public FloorVector2 centreOffset = new FloorVector2(0f, 0f);
    public float slotOffset = 0.2f;
    public float heightOffset = 0f;
    
    public ItemID restrictedItemTypeId = ItemID._NONE;
    public int shelfItemSlotCount = 4;
    
    public int Serialise(byte[] buffer, int offset)
    {
        offset = coord.Serialise(buffer, offset);
        offset = DataEncoder.Encode(height, buffer, offset);
        offset = DataEncoder.Encode(centreOffset, buffer, offset);
        offset = DataEncoder.Encode(slotOffset, buffer, offset);
        offset = DataEncoder.Encode(heightOffset, buffer, offset);
        offset = DataEncoder.Encode(restrictedItemTypeId, buffer, offset);
        offset = DataEncoder.Encode(shelfItemSlotCount, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        this.coord = new FloorIntVector2();
        offset = coord.Deserialise(buffer, offset);
        offset = DataEncoder.Decode(out this.height, buffer, offset);
        offset = DataEncoder.Decode(out this.centreOffset, buffer, offset);
        offset = DataEncoder.Decode(out this.slotOffset, buffer, offset);
        if (Game.instance.currentBundleVersion >= 127)
        {
            offset = DataEncoder.Decode(out this.heightOffset, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 111)
        {
            offset = DataEncoder.Decode(out this.restrictedItemTypeId, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 252)
        {
            offset = DataEncoder.Decode(out this.shelfItemSlotCount, buffer, offset);
        }
        
        return offset;
    }
}
