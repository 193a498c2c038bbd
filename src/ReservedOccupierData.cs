/// <summary>
/// Marks a layer as kept free for an occupier that another entity will place there.
/// </summary>
public class ReservedOccupierData : FloorTileLayerDataComponent
{
	public EntityInfo.Type entityType;

	public byte entityTypeId;

	/// <summary>
	/// Stays -1 until set, meaning no source entity.
	/// </summary>
	public int sourceEntityUId = -1;

	public ReservedOccupierData()
	{
		// Tags this component kind for the floor tile layer.
		this.typeId = FloorTileLayerDataComponent.TypeID.RESERVED_OCCUPIER;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The enum is stored as an int. Fields go out in the order entity type, type id, source
		// uid, and Deserialise reads them back in the same order, so both methods must change
		// together.
		offset = DataEncoder.Encode((int)this.entityType, buffer, offset);
		offset = DataEncoder.Encode(this.entityTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.sourceEntityUId, buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		int type;
		offset = DataEncoder.Decode(out type, buffer, offset);
		this.entityType = (EntityInfo.Type)type;
		offset = DataEncoder.Decode(out this.entityTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.sourceEntityUId, buffer, offset);
		return offset;
	}
}
