/// <summary>
/// Pairs a floor detail type with its relative weight for random picking.
/// </summary>
public class ScenarioDetailWeighting
{
	public FloorTileLayer.DetailType detailType;

	public int weight;
}
