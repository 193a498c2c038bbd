/// <summary>
/// Carries a request to place a flag on one floor tile layer, stored as a layer reference so it can
/// be serialised. Process resolves the reference and fails if the layer is gone. It then creates
/// the flag for the issuing player, makes that player recheck building transport connections from
/// the layer, and reports whether a flag was made. GetFocusLayer resolves the same reference, and
/// serialisation writes only that reference before the base fields.
/// </summary>
public class CreateFlagUserCommand : UserCommand {

	FloorTileLayerRef floorTileLayerRef;

	public override byte byteTypeId { get { return (byte)UserCommandType.CREATE_FLAG; } set { } }

	public CreateFlagUserCommand() { }

	public CreateFlagUserCommand(FloorTileLayer layer) {

		this.floorTileLayerRef = layer.GetRef();
	}

	public override bool Process() {
		FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(floorTileLayerRef);
		if (layer == null) {
			return false;
		}

		Player player = Game.instance.playerManager.GetPlayerByGameId(playerId);

		Flag flag = Game.instance.CreateFlag(layer, player, false);

		player.RecheckBuildingTransportConnectionsFromLayer(layer);

		return flag != null;

	}

	public override FloorTileLayer GetFocusLayer() {
		return Game.instance.floorData.GetFloorTileLayerByRef(floorTileLayerRef);
	}

	public override string ToString() {
		return ReusableData.FormatString("{0} - floorTileLayerRef: {1}",
			base.ToString(),
			floorTileLayerRef);
	}
	
	//######################//
	/// BUFFER SERIALISATION //
	//######################//

	public override int Serialise(byte[] buffer, int offset) {
		
		offset = floorTileLayerRef.Serialise(buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {

		floorTileLayerRef = new FloorTileLayerRef();
		offset = floorTileLayerRef.Deserialise(buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
