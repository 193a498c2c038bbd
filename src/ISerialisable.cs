/// <summary>
/// Writes to or reads from a byte buffer starting at an offset, and each call returns an int.
/// </summary>
public interface ISerialisable
{
	int Serialise(byte[] buffer, int offset);

	int Deserialise(byte[] buffer, int offset);
}
