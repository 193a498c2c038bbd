/// <summary>
/// Floor tile layer data component that holds a tile's temperature, moisture and fertility, and
/// writes them to and reads them from a byte buffer.
/// </summary>
public class BiomeData : FloorTileLayerDataComponent
{
	public float temperature;

	public float moisture;

	public float fertility;

	public BiomeData()
	{
		this.typeId = FloorTileLayerDataComponent.TypeID.BIOME;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Each Encode returns the offset just past the value it wrote, so the calls are chained.
		// Deserialise must read the three floats in this same order.
		offset = DataEncoder.Encode(this.temperature, buffer, offset);
		offset = DataEncoder.Encode(this.moisture, buffer, offset);
		offset = DataEncoder.Encode(this.fertility, buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.temperature, buffer, offset);
		offset = DataEncoder.Decode(out this.moisture, buffer, offset);
		offset = DataEncoder.Decode(out this.fertility, buffer, offset);
		return offset;
	}
}
