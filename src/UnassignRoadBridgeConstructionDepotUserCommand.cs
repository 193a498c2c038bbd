/*
 * Replays the removal of the link between a road bridge and its construction depot. Both entities
 * are carried by uid so the command can be serialised and resolved again when processed.
 */
using System;

public class UnassignRoadBridgeConstructionDepotUserCommand : UserCommand
{
	public override byte byteTypeId {
		get => (byte)UserCommand.Type.Unassign_Road_Bridge_Construction_Depot;
		set { }
	}

    public UnassignRoadBridgeConstructionDepotUserCommand() { }
    /// <summary>
    /// Only the uids are kept, and Process looks the entities up again.
    /// </summary>
    public UnassignRoadBridgeConstructionDepotUserCommand(RoadBridge roadBridge, Building constructionDepot)
    {
        roadBridgeUId = roadBridge.uid;
        constructionDepotUId = constructionDepot.uid;
	}

    public override bool Process()
    {
        var roadBridge = Game.instance.GetEntityByUId<RoadBridge>(roadBridgeUId);
        var constructionDepot = Game.instance.GetEntityByUId<Building>(constructionDepotUId);

        // Fails without changing anything if either entity no longer exists. Otherwise both sides
        // of the link are cleared, the bridge first and then the depot's production data.
        if (roadBridge == null || constructionDepot == null) return false;

        roadBridge.UnsetConstructionDepot();
        (constructionDepot.productionData as BuildingProductionRoadBridgeConstructionDepotData).UnsetRoadBridge();

        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - roadBridgeUId: {1}, constructionDepotUId: {2}", base.ToString(),
            roadBridgeUId, constructionDepotUId);
    }

    /// <summary>
    /// Subclass fields are written before the base fields, and Deserialise reads them back in that
    /// same order.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(roadBridgeUId, buffer, offset);
        offset = DataEncoder.Encode(constructionDepotUId, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out roadBridgeUId, buffer, offset);
        offset = DataEncoder.Decode(out constructionDepotUId, buffer, offset);

        return base.Deserialise(buffer, offset);
    }

    int roadBridgeUId;
    int constructionDepotUId;
}
