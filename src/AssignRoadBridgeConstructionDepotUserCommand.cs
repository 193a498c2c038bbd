/// <summary>
/// Links a road bridge to the building acting as its construction depot, in both directions.
/// Process resolves both uids, has the bridge record the depot, then has the depot's production
/// data record the bridge. Only the two uids and the base data are encoded.
/// </summary>
public class AssignRoadBridgeConstructionDepotUserCommand : UserCommand
{
	private int				roadBridgeUId;

	private int				constructionDepotUId;

	private FloorTileLayerRef startLayerRef;
	
	private FloorTileLayerRef endLayerRef;

	public override byte byteTypeId
	{
		get
		{
			return 131;
		}
		set
		{
		}
	}

	public AssignRoadBridgeConstructionDepotUserCommand()
	{
	}

	public AssignRoadBridgeConstructionDepotUserCommand(RoadBridge roadBridge, Building constructionDepot)
	{
		// Both arguments must be non-null, since their uids are read directly.
		roadBridgeUId			= roadBridge.uid;
		constructionDepotUId	= constructionDepot.uid;
	}

	public override bool Process()
	{
		RoadBridge entityByUId = Game.instance.GetEntityByUId<RoadBridge>(this.roadBridgeUId);
		Building entityByUId2 = Game.instance.GetEntityByUId<Building>(this.constructionDepotUId);
		// Either uid failing to resolve aborts before any link is made.
		if (entityByUId == null || entityByUId2 == null)
		{
			return false;
		}
		// The bridge side is set first. The cast below needs the depot's productionData to be a
		// BuildingProductionRoadBridgeConstructionDepotData.
		entityByUId.SetConstructionDepot(entityByUId2);
		(entityByUId2.productionData as BuildingProductionRoadBridgeConstructionDepotData).SetRoadBridge(entityByUId);
		return true;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, int>("{0} - roadBridgeUId: {1}, constructionDepotUId: {2}", base.ToString(), this.roadBridgeUId, this.constructionDepotUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Bridge uid precedes depot uid; Deserialise reads them in the same order.
		offset		= DataEncoder.Encode(this.roadBridgeUId, buffer, offset);
		offset		= DataEncoder.Encode(this.constructionDepotUId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.roadBridgeUId, buffer, offset);
		offset = DataEncoder.Decode(out this.constructionDepotUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
