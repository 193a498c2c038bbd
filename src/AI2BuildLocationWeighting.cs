/// <summary>
/// A place the AI may build near. Each pass adds weight to totalWeight, and the winner's total
/// is cleared, so places take turns.
/// </summary>
public class AI2BuildLocationWeighting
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
}
