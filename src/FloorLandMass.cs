/// <summary>
/// One connected land mass of the map: its id (as held by FloorTile.landMassId, from 1) and the
/// bounds of its tiles. The bounds start inverted so the first tile found sets them.
/// </summary>
public class FloorLandMass : ISerialisable
{
	public int id;
	public int minX = 5000;
	public int minY = 5000;
	public int maxX;
	public int maxY;

	/// <summary>
	/// Field order id, minX, maxX, minY, maxY is the saved layout; Deserialise must match it.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.id, buffer, offset);
		offset = DataEncoder.Encode(this.minX, buffer, offset);
		offset = DataEncoder.Encode(this.maxX, buffer, offset);
		offset = DataEncoder.Encode(this.minY, buffer, offset);
		offset = DataEncoder.Encode(this.maxY, buffer, offset);

		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.id, buffer, offset);
		offset = DataEncoder.Decode(out this.minX, buffer, offset);
		offset = DataEncoder.Decode(out this.maxX, buffer, offset);
		offset = DataEncoder.Decode(out this.minY, buffer, offset);
		offset = DataEncoder.Decode(out this.maxY, buffer, offset);

		return offset;
	}
}
