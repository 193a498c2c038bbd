/// <summary>
/// Entry that reports an integer weighting through GetWeighting.
/// </summary>
public interface IWeightingEntry
{
	int GetWeighting();
}
