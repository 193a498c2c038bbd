/// <summary>
/// One port expedition: the building that the expedition founds. Its construction costs are the
/// provisions the colony ship must load.
/// </summary>
public class PortExpeditionInfo : ISerialisable
{
	public BuildingID targetBuildingId;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(targetBuildingId, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out targetBuildingId, buffer, offset);
		return offset;
	}
}
