/// <summary>
/// A place the AI may build near. Each pass adds weight to totalWeight, and the winner's total
/// is cleared, so places take turns.
/// </summary>
public class AI2BuildLocationWeighting : ISerialisable
{
	public FloorIntVector2 coord;

	public int weight;

	public int totalWeight;

	public void ProcessWeight()
	{
		totalWeight += weight;
	}

	public void ClearTotalWeight()
	{
		totalWeight = 0;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(coord, buffer, offset);
		offset = DataEncoder.Encode(weight, buffer, offset);
		offset = DataEncoder.Encode(totalWeight, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out coord, buffer, offset);
		offset = DataEncoder.Decode(out weight, buffer, offset);
		offset = DataEncoder.Decode(out totalWeight, buffer, offset);
		return offset;
	}
}
