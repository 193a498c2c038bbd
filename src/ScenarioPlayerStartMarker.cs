/// <summary>
/// Utility that holds a scenario player and, on creation, hard-occupies its own layer coordinate.
/// </summary>
public class ScenarioPlayerStartMarker : Utility
{
	public ScenarioPlayer scenarioPlayer;

	public override void OnCreation(FloorTileLayer layer, FloorIntVector2 rotation)
	{
		base.OnCreation(layer, rotation);
		this.SetOccupier(FloorTileLayer.OccupierType.HARD, layer, layer.coord, rotation, null, null);
	}
}
