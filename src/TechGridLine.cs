/// <summary>
/// Stores a grid position and size as four ints and writes or reads them with DataEncoder in the
/// order x, y, width, height, returning the offset past the last value. TechInfo.gridLines holds
/// these values. When the constructor call leaves out height, it is 0.
/// </summary>
public struct TechGridLine : ISerialisable
{
	public int x;
	public int y;
	public int width;
	public int height;

	public TechGridLine(int x, int y, int width, int height = 0)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.x, buffer, offset);
        offset = DataEncoder.Encode(this.y, buffer, offset);
        offset = DataEncoder.Encode(this.width, buffer, offset);
        offset = DataEncoder.Encode(this.height, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.x, buffer, offset);
        offset = DataEncoder.Decode(out this.y, buffer, offset);
        offset = DataEncoder.Decode(out this.width, buffer, offset);
        offset = DataEncoder.Decode(out this.height, buffer, offset);

        return offset;
    }
}
