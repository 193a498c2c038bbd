/*
 * Describes a player's request to place a building, held as plain data that can be serialised and
 * run in three stages. Prepare shows a temporary building and a prepared site before processing.
 * Unprepare hides that preview and notes that it happened. Process validates the position, creates
 * the real building and may record a follow-up command for it. Game's dictionary, keyed by
 * preparedCommandUId, holds the temporary building and links Prepare to Unprepare; Serialise and
 * Deserialise handle the same fields in the same order.
 */
using System.Collections.Generic;

public class CreateBuildingUserCommand : UserCommand {

	BuildingID buildingTypeId;
	Age age;
	int rotation;
	bool isFlipped;
	int manualHeightChange;
	FloorTileLayerRef floorTileLayerRef;
	public Building.State initialState;
	bool isCreateFlag;
	bool isConstructionPaused;
	TerritoryOwnershipRequirementType territoryOwnershipRequirementType;
	/// <summary>
	/// Follow-up command to run once the building exists. Process treats it as an
	/// AssignExpeditionBoatNewHarbourUserCommand, gives it the new building as its port and records
	/// it, but only on the issuing player's own machine.
	/// </summary>
	public UserCommand queuedCmd;

	/// <summary>
	/// The setter ignores its value, so the type id always reports CREATE_BUILDING.
	/// </summary>
	public override byte byteTypeId { get { return (byte)UserCommandType.CREATE_BUILDING; } set { } }

	public Building createdBuilding { get; protected set; }

	/// <summary>
	/// Set by Unprepare; Process reads it to mark the created building PostPrepared instead of
	/// Default.
	/// </summary>
	bool hadPrepared;

	public CreateBuildingUserCommand() { }



	/// <summary>
	/// Only a reference to the layer is kept, so Serialise can write the command as plain data. The
	/// defaults give a player-owned building under construction, unpaused, with no queued command.
	/// </summary>
	public CreateBuildingUserCommand(
		BuildingID buildingTypeId, Age age, int rotation, bool isFlipped, int manualHeightChange, FloorTileLayer layer,
		TerritoryOwnershipRequirementType territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwned,
		Building.State initialState = Building.State.UNDER_CONSTRUCTION, bool isCreateFlag = false, bool isConstructionPaused = false, UserCommand queuedCmd = null) {

		this.buildingTypeId = buildingTypeId;

		this.age = age;
		this.rotation = rotation;
		this.isFlipped = isFlipped;
		this.manualHeightChange = manualHeightChange;
		this.initialState = initialState;
		this.isCreateFlag = isCreateFlag;
		this.isConstructionPaused = isConstructionPaused;
		this.territoryOwnershipRequirementType = territoryOwnershipRequirementType;

		this.floorTileLayerRef = layer.GetRef();
		this.queuedCmd = queuedCmd;
	}

	public override void Prepare() {
		base.Prepare();

		FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(floorTileLayerRef);
		// The main base sits on the land layer one step from the chosen layer, against the
		// rotation vector; Process uses the same base (layer.coord minus the rotation vector) for
		// train platforms. If there is no land layer there, nothing is previewed.
		FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(layer.coord + FloorIntVector2.Reverse(FloorIntVector2.CreateFromRotationInt(rotation)));
		if (landLayer != null) {

			Building building = Entity.GenerateObject<Building>((byte)buildingTypeId);

			// Temporary ids count up from preparedEntityUIdOffset through
			// preparedEntityUIdCounter, so each preview entity of this command gets its own id.
			building.OnTempCreation(age, preparedEntityUIdOffset + preparedEntityUIdCounter++);
			// Stored as a one-item list under this command's id; Unprepare reads entry 0 to hide
			// it.
			Game.instance.preparedCommandUIdPreparedEntityDict[preparedCommandUId] = new List<Entity>() { building };

			// TEMPORARY keeps the preview apart from real buildings, while tempConstructionState
			// gives it the look of a building under construction.
			building.state = Building.State.TEMPORARY;
			building.tempConstructionState = Building.State.UNDER_CONSTRUCTION;
			building.preparedState = Building.PreparedState.Prepared;

			building.tempOccupierData.mainBaseLayer = landLayer;
			building.tempOccupierData.isFlipped = isFlipped;
			building.tempOccupierData.rotation = FloorIntVector2.CreateFromRotationInt(rotation);
			building.CreateRender();

			// UnprepareBuildingSite later receives the same arguments, so both calls must stay in
			// step.
			Game.instance.PrepareBuildingSite(this.GetPlayer(), buildingTypeId, layer, FloorIntVector2.CreateFromRotationInt(rotation), isFlipped, manualHeightChange, preparedCommandUId, building);

		}
	}

	public override void Unprepare() {
		base.Unprepare();

		FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(floorTileLayerRef);
		Game.instance.UnprepareBuildingSite(GetPlayer(), buildingTypeId, layer, FloorIntVector2.CreateFromRotationInt(rotation), isFlipped, manualHeightChange, preparedCommandUId);

		// Set even when no preview entity is found, because the site itself was still prepared and
		// unprepared.
		hadPrepared = true;
		if (Game.instance.preparedCommandUIdPreparedEntityDict.TryGetValue(preparedCommandUId, out List<Entity> entities)) {

			// Hides the temporary building and removes the dictionary entry, so a second Unprepare
			// finds nothing left to hide.
			Entity tempBuilding = entities[0];
			GameRender.instance.QueueEntityRenderHide(tempBuilding);
			Game.instance.preparedCommandUIdPreparedEntityDict.Remove(preparedCommandUId);
		}
	}

	/// <summary>
	/// Returns false when the layer is gone, validation fails or creation returns null. Otherwise
	/// the new building stays in createdBuilding for OnProcessed and GetFocusLayer.
	/// </summary>
	public override bool Process() {
		FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(floorTileLayerRef);
		if (layer == null) {
			return false;
		}

		Player player = GetPlayer();

		// Handle train stations.
		List<FloorTileLayerDirections> extraValidityLayers = null;
		// Train stations also need each platform tile checked. Those tiles go to the validity
		// check as extraValidityLayers, which stays null for other buildings.
		BuildingTrainStationDataInfo trainStationInfo = buildingTypeId.ToInfo().GetCompInfo<BuildingTrainStationDataInfo>( EntityDataComponent.TypeID.Building_Train_Station);
		if (trainStationInfo != null) {

			extraValidityLayers = new List<FloorTileLayerDirections>();

			foreach (TrainStationPlatformGroupSpec platformGroupSpec in trainStationInfo.platformGroupSpecs) {
				foreach (FloorIntVector2 platformOffsetPos in platformGroupSpec.offsets) {

					// Flipping happens before rotation, so a flipped station mirrors its platform
					// offsets in the unrotated frame.
					if (isFlipped) {
						platformOffsetPos.Flip();
					}
					FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(platformOffsetPos, rotation);

					var dividedDir = FloorIntVector2.Rotate(platformGroupSpec.platformDir, rotation);

					// Each platform tile is the base coordinate plus the rotated offset plus the
					// rotated platform direction. For example, a rotated offset of (2,0) and a
					// rotated direction of (0,1) give base + (2,1).
					FloorIntVector2 platformCoord = layer.coord - FloorIntVector2.CreateFromRotationInt(rotation) + rotatedOffset + dividedDir;
					FloorTileLayer platformLayer = Game.instance.floorData.GetLandLayer(platformCoord);

					// Each platform tile carries two directions: the platform direction turned one
					// and three rotation steps past the building's rotation.
					extraValidityLayers.Add(new FloorTileLayerDirections() { layer = platformLayer, dirHash = new HashSet<FloorIntVector2>() {
						FloorIntVector2.Rotate(platformGroupSpec.platformDir, rotation + 1),
						FloorIntVector2.Rotate(platformGroupSpec.platformDir, rotation + 3)
					} });
				}
			}
		}

		// The shared ReusableData.tempValidityResult receives the detailed result; only the
		// returned boolean decides here.
		if (!Game.instance.IsValidBuildingPosition(player, layer, buildingTypeId, age, FloorIntVector2.CreateFromRotationInt(rotation),
				isFlipped, manualHeightChange, territoryOwnershipRequirementType, false, ref ReusableData.tempValidityResult, null, null, false, extraValidityLayers, null)) {

			return false;
		}

		createdBuilding = Game.instance.CreateBuilding(buildingTypeId, age, layer, FloorIntVector2.CreateFromRotationInt(rotation), isFlipped, manualHeightChange,
			player, initialState, isCreateFlag, isConstructionPaused);

		if (createdBuilding != null) {
			// A building created after a preview is marked PostPrepared; one created without a
			// preview is marked Default.
			createdBuilding.preparedState = hadPrepared ? Building.PreparedState.PostPrepared : Building.PreparedState.Default;

			if (queuedCmd != null) {
				if (player.IsMe()) {
					AssignExpeditionBoatNewHarbourUserCommand cmd = queuedCmd as AssignExpeditionBoatNewHarbourUserCommand;
					cmd.SetPort(createdBuilding);
					Game.instance.RecordUserCommand(queuedCmd, player);
				}
			}
		}

		return createdBuilding != null;
	}

	/// <summary>
	/// Only in networked mode, and only if the player has AI logic, the created building is
	/// registered against this command's uid before the base handling runs.
	/// </summary>
	public override void OnProcessed() {
		if (Game.instance.networkMode == Game.NetworkMode.NETWORKED) {
			AI2LogicData ai2 = GetPlayer().ai2;
			if (ai2 != null) {
				ai2.RegisterCreatedBuilding(uid, createdBuilding);
			}
		}
		base.OnProcessed();
	}

	/// <summary>
	/// Null until Process has created a building.
	/// </summary>
	public override FloorTileLayer GetFocusLayer() {
		return createdBuilding?.occupierData.mainBaseLayer;
	}

	public override string ToString() {
		return ReusableData.FormatString("{0} - floorTileLayerRef: {1}, buildingTypeId: {2}, age: {3}, rotation: {4}, isFlipped: {5}, initialState: {6}, isConstructionPaused: {7}, manualHeightChange: {8}",
			base.ToString(),
			floorTileLayerRef,
			buildingTypeId,
			age,
			rotation,
			isFlipped,
			initialState,
			isConstructionPaused,
			manualHeightChange);
	}
	
	//######################//
	/// BUFFER SERIALISATION //
	//######################//

	public override int Serialise(byte[] buffer, int offset) {
		
		// Fields are written in a fixed order that Deserialise must read back exactly, and the
		// base class's fields follow them.
		offset = DataEncoder.Encode(this.buildingTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.age, buffer, offset);
		// Rotation is narrowed to one byte, so it must fit in 0 to 255.
		offset = DataEncoder.Encode((byte)this.rotation, buffer, offset);
		offset = DataEncoder.Encode(this.isFlipped, buffer, offset);
		offset = DataEncoder.Encode(this.manualHeightChange, buffer, offset);
		offset = floorTileLayerRef.Serialise(buffer, offset);
		offset = DataEncoder.Encode((byte)this.initialState, buffer, offset);
		offset = DataEncoder.Encode(this.isCreateFlag, buffer, offset);
		offset = DataEncoder.Encode(this.isConstructionPaused, buffer, offset);
		offset = DataEncoder.Encode(this.territoryOwnershipRequirementType, buffer, offset);
		// The queued command is encoded inside this command's data.
		offset = DataEncoder.Encode(queuedCmd, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {

		offset = DataEncoder.Decode(out this.buildingTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.age, buffer, offset);
		offset = DataEncoder.Decode(out byte rotationByte, buffer, offset);
		this.rotation = rotationByte;
		offset = DataEncoder.Decode(out this.isFlipped, buffer, offset);
		offset = DataEncoder.Decode(out this.manualHeightChange, buffer, offset);
		this.floorTileLayerRef = new FloorTileLayerRef();
		offset = this.floorTileLayerRef.Deserialise(buffer, offset);
		offset = DataEncoder.Decode(out byte initialStateByte, buffer, offset);
		this.initialState = (Building.State)initialStateByte;
		offset = DataEncoder.Decode(out this.isCreateFlag, buffer, offset);

		// Fields added later are read only when the bundle being deserialised is at least the
		// given version. Older data leaves them at their type defaults, so isConstructionPaused
		// stays false and queuedCmd stays null.
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 978) {
			offset = DataEncoder.Decode(out this.isConstructionPaused, buffer, offset);
		}

		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1389) {
			offset = DataEncoder.Decode(out this.territoryOwnershipRequirementType, buffer, offset);
		}

		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1606) {
			offset = DataEncoder.Decode<UserCommand>(out this.queuedCmd, buffer, offset);
		}

		return base.Deserialise(buffer, offset);
	}
}
