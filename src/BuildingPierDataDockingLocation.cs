/*
 * Describes one docking spot: a start water layer, a step direction, a tile count and the boat
 * currently assigned to it. The layer is saved as a floor ref and the boat as a uid. Deserialise
 * keeps these in pp fields until OnPostDeserialise turns them back into objects, which needs the
 * floor and entities to exist.
 */
using UnityEngine;

public class BuildingPierDataDockingLocation : ISerialisable
{
	public void OnPostDeserialise()
	{
		if (this.ppLayerRef != null)
		{
			this.layer = this.ppLayerRef.GetLayer();
		}
		this.assignedBoat = Game.instance.GetEntityByUId<Boat>(this.ppAssignedBoatUId);
	}

	public override string ToString()
	{
		// Reads layer.coord, so layer must be set before this is called.
		return ReusableData.FormatString<FloorIntVector2, FloorIntVector2, int, string>("BuildingPierDataDockingLocation: {0}, dir: {1}, length: {2}, assignedBoat: {3}", this.layer.coord, this.direction, this.length, (this.assignedBoat != null) ? this.assignedBoat.ToString() : "[null]");
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeFloorTileLayer(this.layer, buffer, offset);
		offset = DataEncoder.Encode(this.direction, buffer, offset);
		offset = DataEncoder.Encode(this.length, buffer, offset);
		offset = DataEncoder.EncodeEntity(this.assignedBoat, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeFloorTileLayer(out this.ppLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out this.direction, buffer, offset);
		offset = DataEncoder.Decode(out this.length, buffer, offset);
		offset = DataEncoder.DecodeEntity(out this.ppAssignedBoatUId, buffer, offset);
		return offset;
	}

	/// <summary>
	/// Stays -1 unless Deserialise reads a uid; OnPostDeserialise looks it up whether or not a boat
	/// was saved.
	/// </summary>
	private int ppAssignedBoatUId = -1;

	public FloorTileLayer layer;

	/// <summary>
	/// When this is null after decoding, OnPostDeserialise leaves layer as it was.
	/// </summary>
	public FloorTileLayerRef ppLayerRef;

	public FloorIntVector2 direction;

	public int length;

	public Boat assignedBoat;
}
