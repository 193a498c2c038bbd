/// <summary>
/// Pairs a unit type with an amount. Clone copies both into a new stack, and Serialise and
/// Deserialise handle the type first, then the amount, so the two stay in step.
/// </summary>
public class UnitStack : ISerialisable
{
	public UnitID unitTypeId;

	public int amount;

	public UnitStack Clone()
	{
		return new UnitStack
		{
			unitTypeId = this.unitTypeId,
			amount = this.amount
		};
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.unitTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.amount, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.unitTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.amount, buffer, offset);
		return offset;
	}
}
