/// <summary>
/// A point on a layer: the layer plus a sub position from the tile centre (subX, subY from -0.5
/// to 0.5), the facing in degrees and whether the mover walks it backwards. Pooled through
/// ReusableData; the layer is saved by reference and found again in OnPostDeserialise.
/// </summary>
public class FloorTileLayerSubLocation : ObjectCacheItem, ISerialisable
{
	public FloorTileLayer layer;

	public float subX;

	public float subY;

	public float rotationY;

	public bool isReverse;

	private FloorTileLayerRef ppLayerRef;

	public void OnPostDeserialise()
	{
		if (ppLayerRef != null)
		{
			layer = ppLayerRef.GetLayer();
			ppLayerRef = null;
		}
		ReusableData.SetLayerSubLocationPool(this);
	}

	public void Copy(FloorTileLayerSubLocation other)
	{
		layer = other.layer;
		subX = other.subX;
		subY = other.subY;
		rotationY = other.rotationY;
		isReverse = other.isReverse;
	}

	/// <summary>
	/// A pooled copy.
	/// </summary>
	public FloorTileLayerSubLocation Clone()
	{
		FloorTileLayerSubLocation clone = ReusableData.GetLayerSubLocation();
		clone.Copy(this);
		return clone;
	}

	/// <summary>
	/// The point in tile units (one per tile).
	/// </summary>
	public FloorVector2 GetFloorVector2()
	{
		return new FloorVector2(layer.coord.x + 0.5f + subX, layer.coord.y + 0.5f + subY);
	}

	/// <summary>
	/// The point in locomotor units (FloorVector2.WORLD_SCALE per tile).
	/// </summary>
	public FloorVector2 GetWorldFloorVector2()
	{
		return GetFloorVector2() * FloorVector2.WORLD_SCALE;
	}

	public override void Release()
	{
		layer = null;
		ppLayerRef = null;
		subX = 0f;
		subY = 0f;
		rotationY = 0f;
		isReverse = false;
		SafeRelease();
	}

	public override string ToString()
	{
		return ReusableData.FormatString("LayerSub[{0}, sub({1}, {2}), rot: {3}, rev: {4}]", (layer != null) ? layer.coord.ToString() : "null", subX, subY, rotationY, isReverse);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeFloorTileLayer(layer, buffer, offset);
		offset = DataEncoder.Encode(subX, buffer, offset);
		offset = DataEncoder.Encode(subY, buffer, offset);
		offset = DataEncoder.Encode(rotationY, buffer, offset);
		offset = DataEncoder.Encode(isReverse, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeFloorTileLayer(out ppLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out subX, buffer, offset);
		offset = DataEncoder.Decode(out subY, buffer, offset);
		offset = DataEncoder.Decode(out rotationY, buffer, offset);
		offset = DataEncoder.Decode(out isReverse, buffer, offset);
		return offset;
	}
}
