/*
 * Pooled base for entity events: a type tag plus the entity uid, tick and an int payload.
 * Subclasses set type in their constructors, add their own payload fields and, where they hold
 * references, clear them in Release before calling the base. The enum lists every event kind and
 * groups related kinds into numeric blocks.
 */
using System;

public class EntityEvent : ObjectCacheItem
{
	/// <summary>
	/// Members without an explicit value count up from the one before. So OnCreation is 0 and
	/// VictoryPointScored is 27, and the block that starts at BuildingTradeTerminalItemSupplied =
	/// 48 ends at MilitaryWatchtowerCaptured = 86. Inserting a member inside a block shifts every
	/// later value in that block.
	/// </summary>
	public enum Type
	{
		OnCreation,
		StateChange,
		HQSpecialInit,
		ResidenceGeneratingEnergy,
		ResidenceSatisfactionChange,
		NaturalResourceAmountChange,
		FloraGrowthChange,
		FloraGrown,
		StorageAddItem,
		NaturalResourceMineNaturalResourceTypeChange,
		PositionUpdated,
		NaturalResourceMineExhausted,
		StructureRefresh,
		FlagToggleHighlightOn,
		FlagToggleHighlightOff,
		TempPositionUpdated,
		NaturalResourceMineBuildingChanged,
		Selectable,
		SelectableHover,
		SelectableSelected,
		NaturalResourceMineValidityChange,
		DestroyHover,
		PlayerChangeColour,
		DestroyOneWaySignalHover,
		CrashedColonyShipRecovered,
		RunestoneControlled,
		RunestoneUncontrolled,
		VictoryPointScored,
		BuildingTradeTerminalItemSupplied = 48,
		BuildingItemContributed,
		BuildingItemWithdrawn,
		BuildingBlessingChanged,
		BridgeValidityUpdated,
		BridgeNeighbourUpdated,
		BridgeSupportUpdated,
		FlagHasRule,
		BuildingChangeFlora,
		BuildingFromProcessing,
		BuildingToProcessing,
		BuildingChangedOwner,
		BuildingRemoved,
		MountainMineOutputResourceToggled,
		BuildingBotCreationStarted,
		BuildingBotCreationCompleted,
		BuildingBotCreationSpecialStarted,
		BuildingBotCreationSpecialCompleted,
		BuildingConstructionCompleted,
		BuildingUpgradeInitiated,
		BuildingUpgradeCancelled,
		BuildingUpgradeCompleted,
		BuildingCompleteProcessing,
		BuildingStartProcessing,
		BuildingCancelProcessing,
		SpacePortShipAction,
		BuildingSubAction,
		EntityToggleValid,
		BuildingItemSold,
		BuildingItemPurchased,
		BuildingStartDestruction1,
		BuildingDestructionComplete,
		MilitaryTakeHit,
		MilitaryTakeDamage,
		MilitaryChangeTarget,
		MilitaryFireProjectile,
		MilitaryToggleRangeIndicator,
		MilitaryUpdateHitPoints,
		MilitaryWatchtowerCaptured,
		/// <summary>
		/// The boat block runs from 90 to 94, so BoatItemAddedToStorage is 94.
		/// </summary>
		BoatAddUnit = 90,
		BoatDockAtPort,
		BoatConstructionStarted,
		BoatConstructionCompleted,
		BoatItemAddedToStorage,
		/// <summary>
		/// The train and track block runs from 97 to 106, ending at TrackOneWaySignalChanged.
		/// </summary>
		TrainStartMoving = 97,
		TrainStopMoving,
		TrainAddUnit,
		TrainDock,
		TrainUndock,
		TrainConstructionStarted,
		TrainConstructionCompleted,
		TrainItemAddedToStorage,
		TrackNeighboursChanged,
		TrackOneWaySignalChanged,
		/// <summary>
		/// The unit block runs from 110 to 146, ending at UnitBlessingChanged. It stops short of
		/// the item block at 150.
		/// </summary>
		UnitFetchItem = 110,
		UnitCompletePickUpItem,
		UnitStartWorkerProcessing,
		UnitCompleteWorkerProcessing,
		UnitStartSleep,
		UnitEndSleep,
		UnitStartPickUpItem,
		UnitUtilityStartPickUpItemA,
		UnitUtilityStartPickUpItemB,
		UnitUtilityStartDropOffItemA,
		UnitUtilityStartDropOffItemB,
		UnitStartDropOffItem,
		UnitCompleteDropOffItem,
		UnitCancelWorkerProcessing,
		UnitStartIdle,
		UnitCompleteIdle,
		UnitInstantRefresh,
		UnitToggleRawMaterial,
		UnitCarrierToggleBlocked,
		UnitStartDestruction1,
		UnitCompleteDestruction1,
		UnitEnergySupplied,
		zzz_UnitHideCarryingRawMaterial,
		UnitOnGameComplete,
		UnitOnWorkerBuildingFuelUpdated,
		UnitWaveAtCamera,
		UnitFarmerToggleHarvesting,
		UnitFarmerToggleSeeding,
		UnitTrainDriverToggleBlocked,
		UnitTrainDriverToggleDocked,
		UnitBoostIndicatorUpdated,
		UnitHeadToWork,
		TreeBoostUpdated,
		FishingBoatToggleCatch,
		FishingBoatProcessChange,
		UnitSoldierArriveAtWork,
		UnitBlessingChanged,
		/// <summary>
		/// The item block spans 150 to 155. The structure and field block spans 160 to 163, road
		/// and bridge 170 to 172, and water and scenario 180 to 181.
		/// </summary>
		ItemCreation = 150,
		ItemAddedToStorage,
		ItemPickedUp,
		ItemOnStartDropOff,
		ItemStartMoveWithinStorage,
		ItemStartDropWithinStorage,
		StructureStartDestruction = 160,
		StructureDestructionComplete,
		FieldHarvestTile,
		FieldPlant,
		RoadBridgeSegmentCompleted = 170,
		RoadBridgeLandRouteChange,
		RoadBridgeBuilderCarryResourcesChanged,
		WaterContentActiveFishingChanged = 180,
		ScenarioStartMarkerPropertyChange,
		/// <summary>
		/// The final block spans 240 to 242.
		/// </summary>
		EntityFogOfWarUpdated = 240,
		EntityToggleVisibility,
		EntityDestroyed
	}

	/// <summary>
	/// Set by each subclass constructor that assigns one. Otherwise it keeps the enum's default,
	/// OnCreation.
	/// </summary>
	public EntityEvent.Type type;

	/// <summary>
	/// Starts at -1 rather than 0, so it differs from any non-negative uid until assigned.
	/// </summary>
	public int entityUId = -1;

	/// <summary>
	/// Starts at -1 rather than 0, so it differs from tick 0 until assigned.
	/// </summary>
	public int tick = -1;

	public int targetInt;
}
