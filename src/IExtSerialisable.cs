/// <summary>
/// Serialisable type that also exposes a settable one-byte type identifier.
/// </summary>
public interface IExtSerialisable : ISerialisable
{
	byte byteTypeId
	{
		get;
		set;
	}
}
