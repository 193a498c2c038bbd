/// <summary>
/// Writes and reads no data; both methods return the offset unchanged.
/// </summary>
public class TransportBoatColonyData : ISerialisable
{
	public int Serialise(byte[] buffer, int offset)
	{
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		return offset;
	}
}
