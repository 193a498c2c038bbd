/// <summary>
/// Extra height per corner (in height units) drawn on top of the layer's corner heights.
/// </summary>
public class FloorTileLayerSubHeightData : FloorTileLayerDataComponent
{
	public float[] subHeights = new float[4];

	public FloorTileLayerSubHeightData()
	{
		this.typeId = FloorTileLayerDataComponent.TypeID.SUB_HEIGHT;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		for (int i = 0; i < 4; i++)
		{
			offset = DataEncoder.Encode(this.subHeights[i], buffer, offset);
		}
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		for (int i = 0; i < 4; i++)
		{
			offset = DataEncoder.Decode(out this.subHeights[i], buffer, offset);
		}
		return offset;
	}
}
