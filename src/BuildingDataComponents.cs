/*
 * Holds per-building data components: empty storage subclasses that differ from
 * BuildingStorageData only by type, a serialisable storage rule, a component that tracks the
 * structures attached to a building, and a component that runs tech research.
 * BuildingStructuresData keeps a live structure list and predicts counts by adding pending create
 * and destroy commands. It recomputes validity and process reduction after each change, and
 * rebuilds its structure references from saved uids after loading. BuildingTechResearchData treats
 * the first project in its list as the active one, checks building state, age and owner
 * requirements before starting, and forwards worker callbacks to that project. Both components
 * write their fields in a fixed order and read newer fields only when the loaded bundle version is
 * high enough.
 */
using System;
using System.Collections.Generic;
/// <summary>
/// This subclass and the other empty ones below add no members and are told apart only by their
/// type.
/// </summary>
public class BuildingStorageOutgoingData:BuildingStorageData
{
}
public class BuildingStorageProductionData:BuildingStorageData
{
}
public class BuildingStorageProductionIncomingData:BuildingStorageData
{
}
public class BuildingStorageRepairData:BuildingStorageData
{
}
public class BuildingStorageRoadBridgeConstructionYardData:BuildingStorageData
{
}
/// <summary>
/// Pairs an item type with a maximum amount, plus a uid that is saved alongside them.
/// </summary>
[Serializable]
public class BuildingStorageRule:ISerialisable
{
	public int zzz_uid;

	public ItemID itemTypeId;

	public int maxAmount;

	/// <summary>
	/// Copies only the item type and maximum amount, so the clone keeps the default zzz_uid of 0
	/// rather than this rule's uid.
	/// </summary>
	public BuildingStorageRule Clone()
	{
		return new BuildingStorageRule
		{
			itemTypeId = this.itemTypeId,
			maxAmount = this.maxAmount
		};
	}

	/// <summary>
	/// The field order here must match Deserialise exactly, because each call returns the offset
	/// just past what it wrote and the next call continues from there.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.zzz_uid, buffer, offset);
		offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.maxAmount, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.zzz_uid, buffer, offset);
		offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.maxAmount, buffer, offset);
		return offset;
	}
}
public class BuildingStorageSpecialData:BuildingStorageData
{
}
public class BuildingStorageTemporaryData:BuildingStorageData
{
}
public class BuildingStorageTransportBufferData:BuildingStorageData
{
}
public class BuildingStorageTransportIncomingData:BuildingStorageData
{
}
public class BuildingStorageTransportOutgoingData:BuildingStorageData
{
}
public class BuildingStructuresData:EntityDataComponent, IBuildingEntityDataComponent, ISerialisable
{
	/// <summary>
	/// Live list of structures; after loading it is rebuilt in OnPostDeserialise from
	/// ppStructureUIds.
	/// </summary>
	public List<Structure> structures = new List<Structure>();

	public Structure entryStructure;

	/// <summary>
	/// Set only by CalculateProcessChanges and never serialised, so it is recomputed after loading.
	/// </summary>
	public float processReduction { get; private set; }

	/// <summary>
	/// Filled from the live list in Serialise and from the buffer in Deserialise; OnPostDeserialise
	/// resolves these uids to entities.
	/// </summary>
	private int[] ppStructureUIds;

	/// <summary>
	/// Stays -1 when no entry uid was read, for example from bundles older than version 1010.
	/// </summary>
	private int ppEntryStructureUId = -1;

	private int zzz_autoFillAttempts;

	[NonSerialized]
	private Building building;

	[NonSerialized]
	public bool isValid;

	/// <summary>
	/// While true, OnStructureDestroyed only drops the structure from the list and skips its
	/// connectivity pass and change handling.
	/// </summary>
	[NonSerialized]
	private bool isRemovingStructures;

	/// <summary>
	/// Pending create and destroy commands that the prediction counts take into account before they
	/// are applied.
	/// </summary>
	[NonSerialized]
	private List<UserCommand> mpPreparedStructureCommands = new List<UserCommand>();

	public event Action onStructuresChanged;

	public BuildingStructuresData()
	{
		this.typeId = EntityDataComponent.TypeID.Building_Structures;
	}

	public BuildingStructuresDataInfo GetInfo()
	{
		return this.building.GetInfo().GetAgeCompInfo<BuildingStructuresDataInfo>(this.building.age, EntityDataComponent.TypeID.Building_Structures);
	}

	public BuildingStructuresDataInfo GetUpgradeInfo()
	{
		// Same lookup as GetInfo but for the age after the building's current one.
		return this.building.GetInfo().GetAgeCompInfo<BuildingStructuresDataInfo>(this.building.age.ToNextAge(), EntityDataComponent.TypeID.Building_Structures);
	}

	public override void OnCreation(Entity entity)
	{
		this.building = (entity as Building);
		base.OnCreation(entity);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		this.building = (entity as Building);
		// Uids that no longer resolve to a Structure are skipped, so the rebuilt list can be
		// shorter than the saved one.
		for (int i = 0; i < this.ppStructureUIds.Length; i++)
		{
			Structure entityByUId = Game.instance.GetEntityByUId<Structure>(this.ppStructureUIds[i]);
			if (entityByUId != null)
			{
				this.structures.Add(entityByUId);
			}
		}
		if (this.ppEntryStructureUId > -1)
		{
			this.entryStructure = Game.instance.GetEntityByUId<Structure>(this.ppEntryStructureUId);
		}
		// Falls back to the building's pdOldEntryStructureUId when the saved entry uid was missing
		// or did not resolve.
		if (this.entryStructure == null)
		{
			this.entryStructure = Game.instance.GetEntityByUId<Structure>(this.building.pdOldEntryStructureUId);
		}
		this.CalculateProcessChanges();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		this.OnLose();
	}

	public override void OnLose()
	{
		base.OnLose();
		this.isRemovingStructures = true;
		// Walks backwards so that entries removed from the list during destruction don't shift the
		// ones still to visit.
		for (int i = this.structures.Count; i-- > 0;)
		{
			// A structure is destroyed if it asks to be or the whole building is destroyed;
			// otherwise it is passed its own OnLose.
			if (this.structures[i].ShouldDestroyOnLose() || this.building.isDestroyed)
			{
				Game.instance.DestroyStructure(this.structures[i]);
			}
			else
			{
				this.structures[i].OnLose();
			}
		}
		this.structures.Clear();
		this.isRemovingStructures = false;
	}

	public void AddAdditionStructurePreparedCommands(CreateStructureUserCommand cmd)
	{
		if (this.mpPreparedStructureCommands == null)
		{
			this.mpPreparedStructureCommands = new List<UserCommand>();
		}
		this.mpPreparedStructureCommands.Add(cmd);
		if (this.onStructuresChanged != null)
		{
			this.onStructuresChanged();
		}
	}

	public void RemoveAdditionStructurePreparedCommands(CreateStructureUserCommand cmd)
	{
		// Matches on preparedCommandUId, so every queued command with the same prepared uid is
		// removed, not just this instance.
		this.mpPreparedStructureCommands.RemoveAll((UserCommand c) => c.preparedCommandUId == cmd.preparedCommandUId);
		if (this.onStructuresChanged != null)
		{
			this.onStructuresChanged();
		}
	}

	public void AddRemovalStructurePreparedCommands(DestroyStructureUserCommand cmd)
	{
		if (this.mpPreparedStructureCommands == null)
		{
			this.mpPreparedStructureCommands = new List<UserCommand>();
		}
		this.mpPreparedStructureCommands.Add(cmd);
		if (this.onStructuresChanged != null)
		{
			this.onStructuresChanged();
		}
	}

	public void RemoveRemovalStructurePreparedCommands(DestroyStructureUserCommand cmd)
	{
		this.mpPreparedStructureCommands.RemoveAll((UserCommand c) => c.preparedCommandUId == cmd.preparedCommandUId);
		if (this.onStructuresChanged != null)
		{
			this.onStructuresChanged();
		}
	}

	/// <summary>
	/// Example: 3 built structures, one create command with 4 floorTileLayerRefs and one destroy
	/// command give 3 + 4 - 1 = 6. A create with a single floorTileLayerRef counts 1 even if
	/// floorTileLayerRefs is also set; one with neither counts 0.
	/// </summary>
	public int GetPreparedStructuresCount()
	{
		int preparedCount = this.structures.Count;
		foreach (UserCommand current in this.mpPreparedStructureCommands)
		{
			CreateStructureUserCommand createStructureUserCommand = current as CreateStructureUserCommand;
			if (createStructureUserCommand != null)
			{
				if (createStructureUserCommand.floorTileLayerRef != null)
				{
					preparedCount++;
				}
				else if (createStructureUserCommand.floorTileLayerRefs != null)
				{
					preparedCount += createStructureUserCommand.floorTileLayerRefs.Count;
				}
			}
			else if (current is DestroyStructureUserCommand)
			{
				preparedCount--;
			}
		}
		return preparedCount;
	}

	public void OnConstructionComplete()
	{
		foreach (Structure current in this.structures)
		{
			current.OnConstructionComplete();
		}
	}

	public void OnDestructionStart()
	{
		foreach (Structure current in this.structures)
		{
			current.OnDestructionStart();
		}
	}

	public void OnDestructionComplete()
	{
	}

	public void OnCaptured()
	{
	}

	public void SetEntryStructure(Structure structure)
	{
		UnityEngine.Debug.Log("SetEntryStructure - structure:" + structure);
		this.entryStructure = structure;
	}

	public void AddStructure(Structure structure)
	{
		this.structures.Add(structure);
		this.OnStructuresChanged();
	}

	public void OnStructureDestroyed(Structure doomedStructure)
	{
		// Removal happens before the guard so that structures also leave the list during bulk
		// removal.
		this.structures.Remove(doomedStructure);
		if (this.isRemovingStructures)
		{
			return;
		}
		this.isRemovingStructures = true;
		FloorTileLayer excludedLayer = null;
		if (this.entryStructure != null)
		{
			excludedLayer = this.entryStructure.occupierData.mainBaseLayer;
		}
		// When the first allowance requires continuity, each remaining structure is tested for a
		// path to the entrance, with the entry's main base layer and the doomed structure's
		// additional base layers excluded; structures left disconnected are destroyed too.
		if (this.GetInfo().structureAllowances[0].doesRequiresContinuous)
		{
			// The shared ReusableData hash is cleared before filling and again afterwards, so no
			// stale layers leak into other users of it.
			ReusableData.tempExcludedLayerHash.Clear();
			foreach (FloorTileLayer current in doomedStructure.occupierData.additionalBaseLayers)
			{
				ReusableData.tempExcludedLayerHash.Add(current);
			}
			// Iterates backwards because destroying a structure here can remove it from the list.
			for (int i = this.structures.Count; i-- > 0;)
			{
				if (!FloorTileLayerPathfinder.IsFarmFieldConnectedToEntrance(this.building, this.GetInfo().structureAllowances[0].structureTypeId, this.structures[i].occupierData.mainBaseLayer, excludedLayer, ReusableData.tempExcludedLayerHash))
				{
					Game.instance.DestroyStructure(this.structures[i]);
				}
			}
			ReusableData.tempExcludedLayerHash.Clear();
		}
		this.OnStructuresChanged();
		this.isRemovingStructures = false;
	}

	public void OnStructureLost(Structure doomedStructure)
	{
		this.OnStructureDestroyed(doomedStructure);
	}

	protected void OnStructuresChanged()
	{
		// Example: minAmount 2 with 1 structure gives isValid false; a minAmount of 0 or less
		// always gives true.
		int minAmount = this.GetInfo().structureAllowances[0].minAmount;
		if (minAmount > 0)
		{
			this.isValid = (this.structures.Count >= minAmount);
		}
		else
		{
			this.isValid = true;
		}
		this.CalculateProcessChanges();
		this.building.CheckForIdleWorkerUnits();
		if (this.onStructuresChanged != null)
		{
			this.onStructuresChanged();
		}
	}

	public void ClearAllStructures()
	{
		this.isRemovingStructures = true;
		for (int i = this.structures.Count; i-- > 0;)
		{
			Game.instance.DestroyStructure(this.structures[i]);
		}
		this.OnStructuresChanged();
		this.isRemovingStructures = false;
	}

	public bool CanPlaceStructure()
	{
		// Checks only that the first allowance permits at least one structure, not how many exist
		// already.
		return this.GetInfo().structureAllowances[0].amount > 0;
	}

	public bool IsAtStructureLimit()
	{
		// Counts in the same way as GetPreparedStructuresCount. Example: amount 5 with 4 built
		// structures and one pending single-layer create gives 5, which is at the limit.
		int preparedCount = this.structures.Count;
		foreach (UserCommand current in this.mpPreparedStructureCommands)
		{
			CreateStructureUserCommand createStructureUserCommand = current as CreateStructureUserCommand;
			if (createStructureUserCommand != null)
			{
				if (createStructureUserCommand.floorTileLayerRef != null)
				{
					preparedCount++;
				}
				else if (createStructureUserCommand.floorTileLayerRefs != null)
				{
					preparedCount += createStructureUserCommand.floorTileLayerRefs.Count;
				}
			}
			else if (current is DestroyStructureUserCommand)
			{
				preparedCount--;
			}
		}
		return preparedCount >= this.GetInfo().structureAllowances[0].amount;
	}

	public float GetPercentStructureComplete()
	{
		// Counts built structures only, ignoring pending commands. Example: 2 of an allowed 4
		// gives 0.5.
		return structures.Count / (float)this.GetInfo().structureAllowances[0].amount;
	}

	private void CalculateProcessChanges()
	{
		BuildingStructuresDataInfo info = this.GetInfo();
		// With no info the method leaves processReduction at its previous value.
		if (info == null)
		{
			return;
		}
		// Only structures above the minimum reduce process time. Example: minAmount 2, 5
		// structures and reductionInProcessTime 0.1 give 3 × 0.1 = 0.3.
		int extraStructures = this.structures.Count - info.structureAllowances[0].minAmount;
		if (extraStructures > 0)
		{
			this.processReduction = extraStructures * info.structureAllowances[0].reductionInProcessTime;
		}
		else
		{
			this.processReduction = 0f;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The uid array is rebuilt from the live list on every save, so it always mirrors the
		// current structures.
		this.ppStructureUIds = new int[this.structures.Count];
		for (int i = 0; i < this.structures.Count; i++)
		{
			this.ppStructureUIds[i] = this.structures[i].uid;
		}
		offset = DataEncoder.Encode(this.ppStructureUIds, buffer, offset);
		offset = DataEncoder.EncodeEntity(this.entryStructure, buffer, offset);
		offset = DataEncoder.Encode(this.zzz_autoFillAttempts, buffer, offset);
		offset = DataEncoder.Encode(this.isValid, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.ppStructureUIds, buffer, offset);
		// Each later field is read only from bundles new enough to contain it; otherwise the field
		// keeps its current value, such as -1 for the entry uid.
		if (Game.instance.currentBundleVersion >= 1010)
		{
			offset = DataEncoder.DecodeEntity(out this.ppEntryStructureUId, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 114)
		{
			offset = DataEncoder.Decode(out this.zzz_autoFillAttempts, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 252)
		{
			offset = DataEncoder.Decode(out this.isValid, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
public class BuildingTechResearchData:EntityDataComponent
{
	public enum State
	{
		IDLE,
		PREPARING,
		PROCESSING
	}

	public enum CanStartResearchResults
	{
		YES,
		NOT_ENOUGH_ENERGY
	}

	/// <summary>
	/// Only index 0 is treated as the active project by GetActiveResearchProject.
	/// </summary>
	public List<BuildingTechResearchProject> activeResearchProjects = new List<BuildingTechResearchProject>();

	public BuildingTechResearchData.State state;

	/// <summary>
	/// Pending pause and resume commands; the last one queued decides IsPreparedPaused.
	/// </summary>
	[NonSerialized]
	public List<ChangeBuildingResearchStatusUserCommand> mpPreparedResearchStateCommands;

	[NonSerialized]
	private Building building;

	/// <summary>
	/// Although marked NonSerialized, this flag is written by Serialise and read back by
	/// Deserialise for bundles at version 1706 or later.
	/// </summary>
	[NonSerialized]
	private bool isPaused;

	public event Action<TechID> onTechResearchStarted;

	public event Action<TechID> onTechResearchCompleted;

	public event Action<TechID> onTechResearchCancelled;

	public event Action<bool> onStateChanged;

	public BuildingTechResearchData()
	{
		this.typeId = EntityDataComponent.TypeID.Building_Tech_Research;
	}

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		this.building = (entity as Building);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		this.building = (entity as Building);
		for (int i = 0; i < this.activeResearchProjects.Count; i++)
		{
			this.activeResearchProjects[i].OnPostDeserialise(this.building);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override void OnLose()
	{
		base.OnLose();
		foreach (BuildingTechResearchProject current in this.activeResearchProjects)
		{
			current.OnDestroy();
		}
	}

	private void SetState(BuildingTechResearchData.State newState)
	{
		this.state = newState;
	}

	public bool CanStartTechResearch()
	{
		// Research can start only on an active building that is not upgrading and has no active
		// project.
		return this.building.state == Building.State.ACTIVE && !this.building.IsUpgrading() && this.GetActiveResearchProject() == null;
	}

	public bool CanStartTechResearch(TechID techTypeId)
	{
		return this.CanStartTechResearch(techTypeId.ToInfo());
	}

	/// <summary>
	/// Rejects the tech if it is unavailable or already researched or being researched by the
	/// owner. It then needs at least one listed building age entry for this building type whose age
	/// the building has reached, plus the owner meeting the tech's requirements.
	/// </summary>
	public bool CanStartTechResearch(TechInfo techInfo)
	{
		if (!this.CanStartTechResearch())
		{
			return false;
		}
		if (!techInfo.isAvailable)
		{
			return false;
		}
		if (this.building.ownerData.owner.HasResearchedTech(techInfo.typeId) || this.building.ownerData.owner.IsResearchingTech(techInfo.typeId))
		{
			return false;
		}
		bool matchesBuildingAge = false;
		foreach (BuildingAge current in techInfo.researchBuildingAges)
		{
			if (current.buildingTypeId == this.building.typeId && (int)this.building.age >= (int)current.age)
			{
				matchesBuildingAge = true;
			}
		}
		return matchesBuildingAge && Requirement.CheckRequirements(this.building.ownerData.owner, techInfo.requirements);
	}

	public bool InitiateTechResearch(TechID techId)
	{
		if (!this.CanStartTechResearch(techId.ToInfo()))
		{
			return false;
		}
		// The project is created and added before the fuel check and the owner notification, so
		// both see it as the active project.
		BuildingTechResearchProject buildingTechResearchProject = new BuildingTechResearchProject();
		buildingTechResearchProject.OnCreation(this.building, techId);
		this.activeResearchProjects.Add(buildingTechResearchProject);
		this.building.fuelConsumptionData.CheckFuelDemands();
		this.building.ownerData.owner.StartResearchingTech(this.building, buildingTechResearchProject);
		if (this.onTechResearchStarted != null)
		{
			this.onTechResearchStarted(techId);
		}
		return true;
	}

	public BuildingTechResearchProject GetActiveResearchProject()
	{
		if (this.activeResearchProjects.Count > 0)
		{
			return this.activeResearchProjects[0];
		}
		return null;
	}

	public void AddPreparedResearchState(ChangeBuildingResearchStatusUserCommand cmd)
	{
		if (this.mpPreparedResearchStateCommands == null)
		{
			this.mpPreparedResearchStateCommands = new List<ChangeBuildingResearchStatusUserCommand>();
		}
		this.mpPreparedResearchStateCommands.Add(cmd);
		if (this.onStateChanged != null)
		{
			this.onStateChanged(this.isPaused);
		}
	}

	public void RemovePreparedResearchState(ChangeBuildingResearchStatusUserCommand cmd)
	{
		this.mpPreparedResearchStateCommands.Remove(cmd);
		if (this.onStateChanged != null)
		{
			this.onStateChanged(this.isPaused);
		}
	}

	public bool IsPreparedPaused()
	{
		if (this.mpPreparedResearchStateCommands != null && this.mpPreparedResearchStateCommands.Count > 0)
		{
			// The most recently queued command wins; with none queued the real pause state is
			// returned.
			return this.mpPreparedResearchStateCommands[this.mpPreparedResearchStateCommands.Count - 1].isPaused;
		}
		return this.IsPaused();
	}

	public bool IsPaused()
	{
		return this.isPaused;
	}

	public void PauseResearch()
	{
		// Pausing twice has no effect, so item demands are removed and consumption stats paused
		// only once.
		if (this.isPaused)
		{
			return;
		}
		this.isPaused = true;
		this.building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Research, this.building);
		this.building.OnPauseConsumptionStats(ItemDemandBase.SourceType.Research);
		if (this.onStateChanged != null)
		{
			this.onStateChanged(this.isPaused);
		}
	}

	public void ResumeResearch()
	{
		if (!this.isPaused)
		{
			return;
		}
		this.isPaused = false;
		// Resuming asks every project to raise its item demands again, since pausing removed them
		// from the owner.
		foreach (BuildingTechResearchProject current in this.activeResearchProjects)
		{
			current.CheckItemDemands(null);
		}
		this.building.OnResumeConsumptionStats(ItemDemandBase.SourceType.Research);
		this.building.ForceIdleCheck();
		if (this.onStateChanged != null)
		{
			this.onStateChanged(this.isPaused);
		}
	}

	public bool CancelTechResearch()
	{
		// Fuel consumption is cancelled even when there is no active project, in which case the
		// method returns false.
		this.building.fuelConsumptionData.Cancel();
		BuildingTechResearchProject activeResearchProject = this.GetActiveResearchProject();
		if (activeResearchProject != null)
		{
			activeResearchProject.Cancel();
			List<Item> itemList = ReusableData.GetItemList();
			this.building.incomingStorageData.GetAllDestinedItems(itemList);
			// Items on their way to this building's incoming storage lose their destination, so
			// they stop heading here for the cancelled project.
			for (int i = itemList.Count; i-- > 0;)
			{
				itemList[i].ClearDestinationBuilding();
			}
			ReusableData.Release(itemList);
			this.activeResearchProjects.Remove(activeResearchProject);
			this.building.ownerData.owner.CancelResearchingTech(activeResearchProject);
			if (this.onTechResearchCancelled != null)
			{
				this.onTechResearchCancelled(activeResearchProject.techId);
			}
			return true;
		}
		return false;
	}

	public void OnCompleteWorkerProcessing(Unit unit)
	{
		BuildingTechResearchProject activeResearchProject = this.GetActiveResearchProject();
		if (activeResearchProject != null)
		{
			activeResearchProject.OnCompleteWorkerProcessing(unit);
			if (activeResearchProject.IsComplete())
			{
				this.CompleteResearch(activeResearchProject);
				if (this.onTechResearchCompleted != null)
				{
					this.onTechResearchCompleted(activeResearchProject.techId);
				}
			}
		}
		// The state returns to IDLE after every worker cycle, whether or not research finished.
		this.SetState(BuildingTechResearchData.State.IDLE);
		this.building.ForceUtilityIdleCheck();
	}

	private void CompleteResearch(BuildingTechResearchProject researchProject)
	{
		this.activeResearchProjects.Remove(researchProject);
		// The project leaves the list before the owner records the tech, so
		// GetActiveResearchProject returns null from that point on.
		this.building.ownerData.owner.AddResearchedTech(researchProject.techId, this.building, true);
	}

	public bool IsItemForResearch(ItemID itemTypeId)
	{
		return this.GetActiveResearchProject() != null && this.GetActiveResearchProject().IsItemForResearch(itemTypeId);
	}

	public bool OnIdleUnit(Unit unit)
	{
		if (this.GetActiveResearchProject() == null)
		{
			// With no active project, items held in production incoming storage are destroyed and
			// the unit gets no research work.
			this.building.productionIncomingStorageData.DestroyStoredItems(false, null);
			return false;
		}
		return this.GetActiveResearchProject().OnIdleUnit(unit);
	}

	public virtual bool OnWorkerUnitReachWork(Unit unit)
	{
		return this.GetActiveResearchProject() != null && this.GetActiveResearchProject().OnWorkerUnitReachWork(unit);
	}

	public void OnWorkerStartIdlePeriod(int startTick)
	{
		if (this.GetActiveResearchProject() != null)
		{
			this.GetActiveResearchProject().OnWorkerStartIdlePeriod(startTick);
		}
	}

	public void OnWorkerEndIdlePeriod(int endTick)
	{
		if (this.GetActiveResearchProject() != null)
		{
			this.GetActiveResearchProject().OnWorkerEndIdlePeriod(endTick);
		}
	}

	public void UpdateProductivity()
	{
		if (this.GetActiveResearchProject() != null)
		{
			this.GetActiveResearchProject().UpdateProductivity();
		}
	}

	public void RecordResearchRate()
	{
		if (this.GetActiveResearchProject() != null)
		{
			this.GetActiveResearchProject().RecordResearchRate();
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.state, buffer, offset);
		offset = DataEncoder.EncodeList<BuildingTechResearchProject>(this.activeResearchProjects, buffer, offset);
		offset = DataEncoder.Encode(this.isPaused, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.state, buffer, offset);
		offset = DataEncoder.DecodeList<BuildingTechResearchProject>(out this.activeResearchProjects, buffer, offset);
		// Older bundles store no pause flag, so isPaused keeps its current value for them.
		if (Game.instance.currentBundleVersion >= 1706)
		{
			offset = DataEncoder.Decode(out this.isPaused, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
