/// <summary>
/// Changes the construction priority for a building type
/// </summary>
public class ChangeBuildingConstructionPriorityUserCommand : UserCommand
{
	public BuildingID buildingTypeId;
	/// <summary>
	/// A byte, so the requested position is limited to 0–255. For example, a caller casting 300 to
	/// byte would send 44.
	/// </summary>
	public byte newIndex;
	
	/// <summary>
	/// The getter returns the fixed Change_Building_Construction_Priority tag, and the setter drops
	/// any value given.
	/// </summary>
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Construction_Priority; set { } }
	
	
	/// <summary>
	/// Fields stay at their defaults until Deserialise fills them.
	/// </summary>
	public ChangeBuildingConstructionPriorityUserCommand() {}
	
	public ChangeBuildingConstructionPriorityUserCommand(BuildingID buildingTypeId, byte newIndex)
	{
		this.buildingTypeId = buildingTypeId;
		this.newIndex = newIndex;
	}
	
	public override bool Process()
	{
		// The issuing player comes from playerId, inherited from UserCommand, so no player field
		// is serialised by this class.
		Player player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
		if (player == null)
		{
			return false;
		}
		// Returns true whenever the player exists. Whatever ChangeBuildingConstructionPriority
		// does with the index is not reflected in the result.
		player.ChangeBuildingConstructionPriority(buildingTypeId, newIndex);
		return true;
	}
	
	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingTypeId: {1}, newIndex: {2}", base.ToString(), buildingTypeId, newIndex);
	}
	
	public override int Serialise(byte[] buffer, int offset)
	{
		// Only the building type id and index are written here; the player id travels in the base
		// fields that follow.
		offset = DataEncoder.Encode(buildingTypeId, buffer, offset);
		offset = DataEncoder.Encode(newIndex, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingTypeId, buffer, offset);
		offset = DataEncoder.Decode(out newIndex, buffer, offset);
		
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Pauses/resumes construction for a single building.
/// </summary>
public class ChangeBuildingConstructionStatusUserCommand : UserCommand
{
	public int buildingUId;
	public bool isPaused;
	
	/// <summary>
	/// Fixed type tag; the empty setter ignores assignments.
	/// </summary>
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Construction_Status; set { } }
	
	
	public ChangeBuildingConstructionStatusUserCommand() {}
	
	public ChangeBuildingConstructionStatusUserCommand(Building building, bool isPaused)
	{
		this.buildingUId = building.uid;
		this.isPaused = isPaused;
	}
	
	/// <summary>
	/// Hands this command to AddPreparedConstructionState after base.Prepare has run. It quietly
	/// does nothing if the building or its constructionData is missing.
	/// </summary>
	public override void Prepare()
	{
		base.Prepare();

		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building?.constructionData == null) { return; }

		building.constructionData.AddPreparedConstructionState(this);
	}

	/// <summary>
	/// Undoes Prepare by passing the same command to RemovePreparedConstructionState. If the
	/// building or its construction data no longer resolves, nothing is removed.
	/// </summary>
	public override void Unprepare()
	{
		base.Unprepare();

		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building?.constructionData == null) { return; }

		building.constructionData.RemovePreparedConstructionState(this);
	}
	
	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// A missing building, or one without constructionData, makes the command fail.
		if (building?.constructionData == null) { return false; }
		// isPaused true calls PauseConstruction and false calls ResumeConstruction. True is
		// returned either way once the construction data exists.
		if (isPaused)
		{
			building.constructionData.PauseConstruction();
		}
		else
		{
			building.constructionData.ResumeConstruction();
		}
		return true;
	}
	
	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, isPaused: {2}", base.ToString(), this.buildingUId, this.isPaused);
	}
	
	public override int Serialise(byte[] buffer, int offset)
	{
		// buildingUId then isPaused, read back in that order by Deserialise before the base
		// fields.
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(isPaused, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out isPaused, buffer, offset);
		
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Sets armed state for a building.
/// </summary>
public class ChangeBuildingMilitaryArmingUserCommand : UserCommand
{
	public int buildingUId;
	public bool isOn;
	
	/// <summary>
	/// Fixed tag for arming; the setter discards values.
	/// </summary>
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Military_Arming; set { } }
	
	
	public ChangeBuildingMilitaryArmingUserCommand() {}
	
	public ChangeBuildingMilitaryArmingUserCommand(Building building, bool isOn)
	{
		buildingUId = building.uid;
		this.isOn = isOn;
	}
	
	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// Fails for a vanished building or one with no militaryData.
		if (building?.militaryData == null) { return false; }
		
		// isOn is passed straight to SetAttackEnabled, and the command reports success for both on
		// and off.
		building.militaryData.SetAttackEnabled(isOn);
		return true;
	}
	
	public override FloorTileLayer GetFocusLayer()
	{
		// The building's main base layer, or null once the building no longer resolves.
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}
	
	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, isOn: {2}", base.ToString(), buildingUId, isOn);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(isOn, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads buildingUId then isOn, matching Serialise.
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out isOn, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Toggles whether a building attacks a given player.
/// </summary>
public class ChangeBuildingMilitaryFireUserCommand : UserCommand
{
	int buildingUId;
	/// <summary>
	/// The target is carried as a one-byte game id and looked up again as a Player in Process.
	/// </summary>
	byte targetPlayerGameId;

	/// <summary>
	/// Public, unlike the two id fields, and part of the wire format along with them.
	/// </summary>
	public bool isOn;

	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Military_Fire; set { } }

	
	public ChangeBuildingMilitaryFireUserCommand() { }
	
	public ChangeBuildingMilitaryFireUserCommand(Building building, Player targetPlayer, bool isOn)
	{
		this.buildingUId = building.uid;
		this.targetPlayerGameId = targetPlayer.gameId;
		this.isOn = isOn;
	}

	public override bool Process()
	{
		// Writes isOn to the Unity console each time the command is processed.
		UnityEngine.Debug.Log("ChangeBuildingMilitaryFireUserCommand.Process - isOn:"+isOn);
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// Looked up before the building check; only the building lookup decides whether processing
		// fails.
		Player player = Game.instance.playerManager.GetPlayerByGameId(targetPlayerGameId);

		if (building?.militaryData == null) { return false; }

		building.militaryData.ToggleAttacking(player, isOn);
		return true;
	}
	
	public override FloorTileLayer GetFocusLayer()
	{
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		// Written between the building uid and isOn. Deserialise reads the same three values in
		// the same order.
		offset = DataEncoder.Encode(targetPlayerGameId, buffer, offset);
		offset = DataEncoder.Encode(isOn, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out targetPlayerGameId, buffer, offset);
		offset = DataEncoder.Decode(out isOn, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Prioritises or deprioritises a specific building for the issuing player.
/// </summary>
public class ChangeBuildingPrioritisationUserCommand : UserCommand
{
	public int buildingUId;
	public bool isOn;
	
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Prioritisation; set { } }
	
	
	public ChangeBuildingPrioritisationUserCommand() {}
	
	/// <summary>
	/// Takes the uid directly rather than a Building, so Process is what confirms the building
	/// exists.
	/// </summary>
	public ChangeBuildingPrioritisationUserCommand(int buildingUId, bool isOn)
	{
		this.buildingUId = buildingUId;
		this.isOn = isOn;
	}
	
	/// <summary>
	/// Registers this command with the issuing player, found through the inherited playerId, after
	/// base.Prepare. It is skipped when the building uid no longer resolves.
	/// </summary>
	public override void Prepare()
	{
		base.Prepare();
		
		if (Game.instance.GetEntityByUId<Building>(buildingUId) == null) {
			return;
		}

		Game.instance.playerManager.GetPlayerByGameId(this.playerId).AddPreparedChangePrioritisationCommand(this);
	}

	/// <summary>
	/// Counterpart of Prepare. It removes the registration through
	/// RemovePreparedChangePrioritisationCommand under the same building check.
	/// </summary>
	public override void Unprepare()
	{
		base.Unprepare();

		if (Game.instance.GetEntityByUId<Building>(buildingUId) == null) {
			return;
		}

		Game.instance.playerManager.GetPlayerByGameId(this.playerId).RemovePreparedChangePrioritisationCommand(this);
	}
	
	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building == null)
		{
			return false;
		}

		// Prioritisation is applied to the issuing player, identified by the inherited playerId.
		Player player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
		// isOn true calls PrioritiseBuilding and false calls DeprioritiseBuilding; either path
		// returns true.
		if (this.isOn)
		{
			player.PrioritiseBuilding(building);
		}
		else 
		{
			player.DeprioritiseBuilding(building);
		}

		return true;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, isOn: {2}", base.ToString(), buildingUId, isOn);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(isOn, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out isOn, buffer, offset);
		
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Apply a production balance change for a goods building. Just wraps the production data's UpdateProductionBalance.
/// </summary>
public class ChangeBuildingProductionBalanceUserCommand : UserCommand
{
	int buildingUId;
	/// <summary>
	/// Handed unchanged to UpdateProductionBalance.
	/// </summary>
	int newBalance;
	
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Production_Balance; set { } }
	
	
	public ChangeBuildingProductionBalanceUserCommand() {}
	
	public ChangeBuildingProductionBalanceUserCommand(Building building, int newBalance)
	{
		this.buildingUId = building.uid;
		this.newBalance = newBalance;
	}

	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// Fails when the building is gone or has no productionData; otherwise
		// UpdateProductionBalance's boolean is returned.
		if (building?.productionData == null) { return false; }

		return building.productionData.UpdateProductionBalance(newBalance);
	}
	
	public override FloorTileLayer GetFocusLayer()
	{
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, newBalance: {2}", base.ToString(), this.buildingUId, this.newBalance);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(newBalance, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out newBalance, buffer, offset);
		
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Toggles whether clearance is enabled on a goods building.
/// </summary>
public class ChangeBuildingProductionClearanceModeUserCommand : UserCommand
{
	public int buildingUId;
	public bool isEnabled;
	
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Production_Clearance_Mode; set { } }
	
	
	public ChangeBuildingProductionClearanceModeUserCommand() {}
	
	public ChangeBuildingProductionClearanceModeUserCommand(Building building, bool isEnabled)
	{
		this.buildingUId = building.uid;
		this.isEnabled = isEnabled;
	}
	
	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building == null)
		{
			return false;
		}
		// Success is reported as soon as the building resolves, whatever UpdateClearanceEnabled
		// does.
		building.productionData.UpdateClearanceEnabled(isEnabled);
		return true;
	}
	
	public override FloorTileLayer GetFocusLayer()
	{
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, isEnabled: {2}", base.ToString(), buildingUId, isEnabled);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		// buildingUId then isEnabled, matched by Deserialise.
		offset = DataEncoder.Encode(isEnabled, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out isEnabled, buffer, offset);
		
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Toggles whether production is enabled on a building (instead of standby)
/// </summary>
public class ChangeBuildingProductionStateUserCommand : UserCommand
{
	int buildingUId;
	/// <summary>
	/// Public while buildingUId is private; both are serialised.
	/// </summary>
	public bool isEnabled;
	
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Production_State; set { } }
	
	
	public ChangeBuildingProductionStateUserCommand() {}
	
	public ChangeBuildingProductionStateUserCommand(Building building, bool isEnabled)
	{
		this.buildingUId = building.uid;
		this.isEnabled = isEnabled;
	}
	
	/// <summary>
	/// Registers this command with the building's production data through
	/// AddPreparedChangePrioritisationCommand, after base.Prepare. It is skipped if the building
	/// uid no longer resolves.
	/// </summary>
	public override void Prepare()
	{
		base.Prepare();
		
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building == null) {
			return;
		}

		building.productionData.AddPreparedChangePrioritisationCommand(this);
	}
	
	/// <summary>
	/// Removes the registration made in Prepare, under the same building check.
	/// </summary>
	public override void Unprepare()
	{
		base.Unprepare();
		
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building == null) {
			return;
		}

		building.productionData.RemovePreparedChangePrioritisationCommand(this);
	}

	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building == null)
		{
			return false;
		}
		
		// The outcome of UpdateEnabled becomes the command's result, so a refused change reports
		// false.
		return building.productionData.UpdateEnabled(isEnabled);
	}
	
	public override FloorTileLayer GetFocusLayer()
	{
		// Null when the building has gone.
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, isEnabled: {2}", base.ToString(), buildingUId, isEnabled);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(isEnabled, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out isEnabled, buffer, offset);
		
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Pauses/resumes research for a single building.
/// </summary>
public class ChangeBuildingResearchStatusUserCommand : UserCommand
{
	public int buildingUId;
	public bool isPaused;

	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Building_Research_Status; set { } }
	

	public ChangeBuildingResearchStatusUserCommand() {}

	public ChangeBuildingResearchStatusUserCommand(Building building, bool isPaused)
	{
		this.buildingUId = building.uid;
		this.isPaused = isPaused;
	}

	/// <summary>
	/// Hands this command to AddPreparedResearchState once base.Prepare has run. A missing building
	/// or missing techResearchData means no registration.
	/// </summary>
	public override void Prepare()
	{
		base.Prepare();

		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building?.techResearchData == null) { return; }

		building.techResearchData.AddPreparedResearchState(this);
	}

	/// <summary>
	/// Paired with Prepare: it removes the same command through RemovePreparedResearchState under
	/// the same checks.
	/// </summary>
	public override void Unprepare()
	{
		base.Unprepare();

		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building?.techResearchData == null) { return; }

		building.techResearchData.RemovePreparedResearchState(this);
	}

	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// A building without techResearchData fails the command rather than throwing.
		if (building?.techResearchData == null) { return false; }
		// isPaused selects PauseResearch or ResumeResearch, and both paths return true.
		if (isPaused)
		{
			building.techResearchData.PauseResearch();
		}
		else
		{
			building.techResearchData.ResumeResearch();
		}
		return true;
	}
	
	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, isPaused: {2}", base.ToString(), this.buildingUId, this.isPaused);
	}
	
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(isPaused, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads buildingUId then isPaused, matching Serialise, before the base fields.
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out isPaused, buffer, offset);
		
		return base.Deserialise(buffer, offset);
	}
}
