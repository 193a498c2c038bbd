/// <summary>
/// A building type id paired with an amount. Clone copies both fields into a new instance.
/// Serialisation writes the type id and then the amount, and reads them back in the same order.
/// </summary>
public class BuildingStack : ISerialisable
{
	public BuildingID buildingTypeId;

	public int amount;

	public BuildingStack Clone()
	{
		BuildingStack buildingStack = new BuildingStack();
		buildingStack.buildingTypeId = buildingTypeId;
		buildingStack.amount = amount;
		return buildingStack;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingTypeId, buffer, offset);
		offset = DataEncoder.Encode(amount, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingTypeId, buffer, offset);
		offset = DataEncoder.Decode(out amount, buffer, offset);
		return offset;
	}
}
