/// <summary>
/// Pairs a start height id with its terrain height value, as listed in
/// NewScenarioWindow.startHeights.
/// </summary>
public class StartHeight {
	public StartHeightID startHeightId;
	public int height;
}
