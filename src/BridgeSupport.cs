/*
 * A bridge support placed on a floor layer above a lower layer. Its layers are saved as references
 * and resolved into live layers in OnPostDeserialise. Later bundle versions add the offset
 * position and a nullable set of inaccessible neighbours to the saved data.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeSupport : ISerialisable
{
	public int id;
	public int cornerIndex = -1;
	public FloorTileLayer layer;
	private FloorTileLayerRef ppLayerRef;
	public FloorTileLayer belowLayer;
	private FloorTileLayerRef ppBelowLayerRef;
	public FloorVector2 offsetPos;
	public int heightChange;
	public int overrideHeight;
	/// <summary>
	/// Can be null, and EncodeNullable and DecodeNullable keep that null state across a save.
	/// </summary>
	public HashSet<FloorIntVector2> inaccessibleNeighbours;

	/// <summary>
	/// Must run after loading, once the referenced layers exist. A null reference leaves the
	/// matching field unset.
	/// </summary>
	public void OnPostDeserialise()
	{
		if (ppLayerRef != null)
		{
			layer = ppLayerRef.GetLayer();
		}
		if (ppBelowLayerRef != null)
		{
			belowLayer = ppBelowLayerRef.GetLayer();
		}
	}

	public void OnDestroy()
	{
	}

	public override string ToString()
	{
		return "[BridgeBaseOffsetSupport]";
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(id, buffer, offset);
		offset = DataEncoder.EncodeFloorTileLayer(layer, buffer, offset);
		offset = DataEncoder.EncodeFloorTileLayer(belowLayer, buffer, offset);
		offset = DataEncoder.Encode(cornerIndex, buffer, offset);
		offset = DataEncoder.Encode(heightChange, buffer, offset);
		offset = DataEncoder.Encode(offsetPos, buffer, offset);
		offset = DataEncoder.EncodeNullable<FloorIntVector2>(inaccessibleNeighbours, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out id, buffer, offset);
		offset = DataEncoder.DecodeFloorTileLayer(out ppLayerRef, buffer, offset);
		offset = DataEncoder.DecodeFloorTileLayer(out ppBelowLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out cornerIndex, buffer, offset);
		offset = DataEncoder.Decode(out heightChange, buffer, offset);
		// From 577 on, the offset position and neighbour set are read. Older bundles leave
		// offsetPos at its default and the set null.
		if (Game.instance.currentBundleVersion >= 577)
		{
			offset = DataEncoder.Decode(out offsetPos, buffer, offset);
		}
		else
		{
			offset = DataEncoder.Decode(out offset, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 577)
		{
			offset = DataEncoder.DecodeNullable<FloorIntVector2>(out inaccessibleNeighbours, buffer, offset);
		}
		return offset;
	}
}
