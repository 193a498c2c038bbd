/// <summary>
/// Why a path or road cannot go on a layer, with the layer and entity concerned.
/// </summary>
public class FloorTileLayerLandRoutePlacementError
{
	public enum Type
	{
		None,
		Occupied,
		OutsideTerritory,
		NoRoom,
		BelowWater,
		TooSteep,
		RoadBridgeUnderConstruction,
		NotRoadPost,
		NoExistingRoadPost,
		InvalidRoadFilterStart,
		InvalidRoadComplete,
		InvalidPathFilter,
		InvalidLayerType,
		AlreadyRoad
	}

	public Type type;

	public FloorTileLayer layer;

	public Entity entity;

	public void Reset()
	{
		type = Type.None;
		layer = null;
		entity = null;
	}

	/// <summary>
	/// The localised message, keyed by the error type's number as the other Lexicon texts are.
	/// </summary>
	public string GetText()
	{
		return Lexicon.GetLocalizedText(ReusableData.FormatString("LandRoutePlacementError_{0}", (int)type));
	}
}
