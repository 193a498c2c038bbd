using System.Collections.Generic;

/// <summary>
/// Whether a layer can be walked on, and the neighbour directions it may not be left or entered
/// by.
/// </summary>
public class FloorTileLayerAccessibilityData : FloorTileLayerDataComponent
{
	public bool isPassable = true;

	public HashSet<FloorIntVector2> bannedNeighbourDirectionHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

	public FloorTileLayerAccessibilityData()
	{
		this.typeId = FloorTileLayerDataComponent.TypeID.ACCESSIBILITY;
	}

	public override void OnPostDeserialise(FloorTileLayer layer)
	{
		base.OnPostDeserialise(layer);
		layer.isPassable = this.isPassable;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.isPassable, buffer, offset);
		offset = DataEncoder.Encode(this.bannedNeighbourDirectionHash, buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.isPassable, buffer, offset);
		offset = DataEncoder.Decode(out this.bannedNeighbourDirectionHash, buffer, offset);
		return offset;
	}
}
