/// <summary>
/// Production data for a road improver: two land route ids and three work values. Serialise writes
/// all five fields before the base data. Deserialise reads the route ids, then reads the work
/// values only for bundle version 1150 or later; older bundles leave those values at 0, and the
/// base data is then read from the current offset.
/// </summary>
public class BuildingProductionRoadImproverDataInfo : BuildingProductionDataInfo
{
	public LandRouteID roadTypeId;
	public LandRouteID pathTypeId;
	public int workValuePerItems;
	public int workValueForRoad;
	public int workValueForPath;

	public BuildingProductionRoadImproverDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Building_Production_Road_Improver;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(roadTypeId, buffer, offset);
		offset = DataEncoder.Encode(pathTypeId, buffer, offset);
		offset = DataEncoder.Encode(workValuePerItems, buffer, offset);
		offset = DataEncoder.Encode(workValueForRoad, buffer, offset);
		offset = DataEncoder.Encode(workValueForPath, buffer, offset);
		
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out roadTypeId, buffer, offset);
		offset = DataEncoder.Decode(out pathTypeId, buffer, offset);
		
		if (Game.instance.currentBundleVersion >= 1150)
		{
			offset = DataEncoder.Decode(out workValuePerItems, buffer, offset);
			offset = DataEncoder.Decode(out workValueForRoad, buffer, offset);
			offset = DataEncoder.Decode(out workValueForPath, buffer, offset);
		}

		return base.Deserialise(buffer, offset);
	}
}
