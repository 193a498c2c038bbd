/*
 * Carries a request to build a road bridge of one type between a start layer and an end layer.
 * Process runs Game.ValidateRoadBridge again on the stored layers and height change. Only on
 * success does it pass the resulting segment layers and layer adjustments to
 * Game.CreateRoadBridge, so the bridge is built from the validated layout rather than from the raw
 * endpoints.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateRoadBridgeUserCommand : UserCommand {

	RoadBridgeID roadBridgeTypeId;
	FloorIntVector2 direction;
	FloorTileLayerRef startLayerRef;
	FloorTileLayerRef endLayerRef;
	int heightChange;
	bool isAutoConstruction;

	public override byte byteTypeId { get { return (byte)UserCommandType.CREATE_ROADBRIDGE; } set { } }

	public CreateRoadBridgeUserCommand() { }

	public CreateRoadBridgeUserCommand(RoadBridgeID roadBridgeTypeId, FloorIntVector2 direction, FloorTileLayer startLayer, FloorTileLayer endLayer,
		int heightChange, bool isAutoConstruction) {

		this.roadBridgeTypeId = roadBridgeTypeId;
		this.direction = direction;
		this.startLayerRef = startLayer.GetRef();
		this.endLayerRef = endLayer.GetRef();
		this.heightChange = heightChange;
		this.isAutoConstruction = isAutoConstruction;

		// Each construction logs the height change to the Unity console.
		Debug.LogFormat("CreateRoadBridgeUserCommand - heightChange: {0}", heightChange);
	}

	public override bool Process() {
		FloorTileLayer startLayer = startLayerRef.GetLayer();
		FloorTileLayer endLayer = endLayerRef.GetLayer();

		Player player = Game.instance.playerManager.GetPlayerByGameId(playerId);

		ValidityResult res = new ValidityResult();
		List<RoadBridgeSegmentLayerResult> roadBridgeSegmentLayerResults = new List<RoadBridgeSegmentLayerResult>();
		// Validation fills roadBridgeSegmentLayerResults and res, and the creation call below
		// depends on both.
		Game.instance.ValidateRoadBridge(player, roadBridgeTypeId, startLayer, endLayer,
				false,
				heightChange,
				out int distance,
				out FloorTileLayer destinationLayer,
				ref roadBridgeSegmentLayerResults,
				ref res);

		// Any result other than Success rejects the whole bridge. Nothing is created.
		if (res.type != ValidityResultType.Success) {
			return false;
		}

		RoadBridge createdBuilding = Game.instance.CreateRoadBridge(
			GetPlayer(), roadBridgeTypeId, direction, roadBridgeSegmentLayerResults, res.layerAdjustments ,isAutoConstruction);

		// Returns false when creation yields no bridge, even after a successful validation.
		if (createdBuilding == null) {
			return false;
		}
		return true;
	}

	public override string ToString() {
		return ReusableData.FormatString("{0} - roadBridgeTypeId: {1}, heightChange:{2}, startLayerRef: {3}, endLayerRef: {4}",
			base.ToString(),
			roadBridgeTypeId,
			heightChange,
			startLayerRef,
			endLayerRef);
	}
	
	//######################//
	/// BUFFER SERIALISATION //
	//######################//

	public override int Serialise(byte[] buffer, int offset) {

		// The write order must match Deserialise: type, direction, start, end, height change,
		// auto-construction flag.
		offset = DataEncoder.Encode(this.roadBridgeTypeId, buffer, offset);
		offset = DataEncoder.Encode(direction, buffer, offset);
		offset = startLayerRef.Serialise(buffer, offset);
		offset = endLayerRef.Serialise(buffer, offset);
		offset = DataEncoder.Encode(heightChange, buffer, offset);
		offset = DataEncoder.Encode(isAutoConstruction, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {

		offset = DataEncoder.Decode(out this.roadBridgeTypeId, buffer, offset);

		// Direction is read only from bundle version 1311 on, and heightChange with
		// isAutoConstruction only from 1312 on. Older data keeps their defaults, so the reader
		// takes exactly the fields that a bundle of that version holds.
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1311) {
			offset = DataEncoder.Decode(out direction, buffer, offset);
		}

		this.startLayerRef = new FloorTileLayerRef();
		offset = this.startLayerRef.Deserialise(buffer, offset);
		this.endLayerRef = new FloorTileLayerRef();
		offset = this.endLayerRef.Deserialise(buffer, offset);
		
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1312) {
			offset = DataEncoder.Decode(out heightChange, buffer, offset);
			offset = DataEncoder.Decode(out isAutoConstruction, buffer, offset);
		}

		return base.Deserialise(buffer, offset);
	}
}
