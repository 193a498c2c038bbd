public static class SerialiseUtils
{
	/// <summary>
	/// Writes obj from the start of buffer and returns the number of bytes written.
	/// </summary>
	public static int GetSerialisation(ISerialisable obj, byte[] buffer)
	{
		return obj.Serialise(buffer, 0);
	}
}
