using System.Collections.Generic;

/// <summary>
/// The outcome of a placement check: the result type, where and on what it failed, the height
/// the placement would sit at, and the layer height changes it needs. Reset before each check.
/// </summary>
public class ValidityResult
{
	public ValidityResultType type;

	public FloorIntVector2 coord;

	public int resultHeight;

	public int entityUId = -1;

	public LandRouteID landRouteTypeId = LandRouteID._None;

	public BuildingID pluralBuildingId;

	public List<FloorTileLayerAdjustment> layerAdjustments = new List<FloorTileLayerAdjustment>();

	public List<FloorTileLayer> layers = new List<FloorTileLayer>();

	/// <summary>
	/// Back to success with nothing collected. The adjustments are only dropped from the list;
	/// their owners release them.
	/// </summary>
	public void Reset()
	{
		type = ValidityResultType.Success;
		coord = FloorIntVector2.ZERO;
		resultHeight = 0;
		entityUId = -1;
		landRouteTypeId = LandRouteID._None;
		pluralBuildingId = default(BuildingID);
		layerAdjustments.Clear();
		layers.Clear();
	}

	public string GetDescription()
	{
		return Lexicon.GetName(type);
	}

	public override string ToString()
	{
		return ReusableData.FormatString("ValidityResult[{0}, coord: {1}, height: {2}, entity: {3}]", type, coord, resultHeight, entityUId);
	}
}
