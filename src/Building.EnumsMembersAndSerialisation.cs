/*
 * Declares the Building enums and the per-building state, and writes that state to the save buffer
 * and reads it back. The state covers state values, flags and the routes to them, unit lists, item
 * demand indexes, owned tiles, consumption stats, and transport connection rules and links.
 * Serialise writes the base entity block and then each field in a fixed order. Deserialise reads
 * the same fields back, skipping any that the save's bundle version lacks, and for a few legacy
 * types it reads a prefix before the base block. References to other objects (flags, units,
 * doorways, storage buildings, connections) come back only as uids or refs in pp fields.
 */
using System.Collections.Generic;

public partial class Building : Entity
{
	#region Enums

	public enum Category
	{
		Residential,
		Food_Production1,
		Item_Production,
		Resource_Collection,
		None, //Used for grouping all possible buildings under a single stat screen button
		Military,
		Transport,
		Storage,
		Research,
		Special,
		Religous,
		Education,
		Alcohol_Production,
		Road_Bridge_Construction,
		Food_Production2
	}

	public enum PreparedState
	{
		Default,
		Prepared,
		PostPrepared
	}

	public enum State
	{
		UNDER_CONSTRUCTION,
		ACTIVE,
		zzz_DISABLED,
		UNDER_DESTRUCTION_1,
		TEMPORARY,
		AUTO_ACTIVATE,
		PLACEHOLDER,
		UNDER_FREE_CONSTRUCTION,
		AUTO_UPGRADED,
		DESTROYED,
		DESTRUCTION_COMPLETE,
		UNDER_DECONSTRUCTION,
		DECONSTRUCTION_COMPLETE,
		HEADQUARTERS_INTRO
	}
	public enum UnitAction
	{
		REMOVE, ADD
	}
	#endregion


	#region Members

	/// <summary>
	/// Saved and restored on every save; a new building starts as TEMPORARY until something else
	/// changes it.
	/// </summary>
	public State state = State.TEMPORARY;
	public State tempConstructionState = State.ACTIVE;

	/// <summary>
	/// Only the flags list is saved, as entity uids; flagsHash is never written by Serialise.
	/// </summary>
	public List<Flag> flags = new List<Flag>();
	public HashSet<Flag> flagsHash = new HashSet<Flag>();

	/// <summary>
	/// None of these three route collections is saved; only nearestFlagRouteLength is.
	/// </summary>
	public List<FloorTileLayer> nearestFlagRoute = new List<FloorTileLayer>();
	public Dictionary<Flag, List<FloorTileLayer>> flagRouteDict = new Dictionary<Flag, List<FloorTileLayer>>();
	public HashSet<FloorTileLayer> flagRoutesLayersHash = new HashSet<FloorTileLayer>();

	/// <summary>
	/// Serialise writes this dictionary, but Deserialise reads that slot into ppDoorwayRefs, so
	/// after a load this dictionary keeps its empty initial value.
	/// </summary>
	private Dictionary<FloorTileLayer, FloorTileLayer> doorways = new Dictionary<FloorTileLayer, FloorTileLayer>();
	
	public List<FlagItemExport> dueForFlagExportItems = new List<FlagItemExport>();
	public List<Item> dueForConsumptionItems = new List<Item>();

	/// <summary>
	/// Still written and read in every save, so removing it would shift every field after it in the
	/// format.
	/// </summary>
	public List<UnitDeployment> zzz_queuedDeployUnits = new List<UnitDeployment>();

	/// <summary>
	/// All three lists are saved as uid arrays. Each is followed by its own saved total and idle
	/// counts, which are separate fields and are not derived from the list lengths.
	/// </summary>
	public List<Unit> constructionUnits = new List<Unit>();
	public List<Unit> workerUnits = new List<Unit>();
	public List<Unit> utilityUnits = new List<Unit>();

	/// <summary>
	/// Not saved.
	/// </summary>
	private List<IBuildingEntityDataComponent> buildingDataComponents = new List<IBuildingEntityDataComponent>();

	// item demands

	private bool doesAcceptItems = true;

	private Age upgradingAge = Age._NONE;

	/// <summary>
	/// All three idle flags start true and are saved. isRepairIdle is read only from bundle 433 on,
	/// so an older save leaves it at true.
	/// </summary>
	private bool isIdle = true;
	private bool isConstructionIdle = true;
	private bool isRepairIdle = true;
	/// <summary>
	/// Item demands and the three per-item indexes below are not part of the save.
	/// </summary>
	public List<ItemDemand> itemDemands = new List<ItemDemand>();

	/// <summary>
	/// Indexed first by item and then by source type, so one item can hold one demand for each
	/// source.
	/// </summary>
	public Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, ItemDemand>> itemTypeDemandDict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, ItemDemand>>( ItemIDComparer.instance );
	public Dictionary<ItemID, List<ItemDemandBase>> itemTypeDemandDictList = new Dictionary<ItemID, List<ItemDemandBase>>( ItemIDComparer.instance );
	public Dictionary<ItemID, int> itemTypeDemandDictCount = new Dictionary<ItemID, int>( ItemIDComparer.instance );

	public List<ItemCategoryDemand> itemCategoryDemands = new List<ItemCategoryDemand>();
	
	/// <summary>
	/// Same three-index layout as the per-item demands, keyed by item category instead and also
	/// unsaved.
	/// </summary>
	public Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, ItemCategoryDemand>> itemCategoryDemandDict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, ItemCategoryDemand>>( ItemCategoryComparer.instance );
	public Dictionary<Item.Category, List<ItemDemandBase>> itemCategoryDemandDictList = new Dictionary<Item.Category, List<ItemDemandBase>>( ItemCategoryComparer.instance );
	public Dictionary<Item.Category, int> itemCategoryDemandDictCount = new Dictionary<Item.Category, int>( ItemCategoryComparer.instance );


	protected List<UnitDemand> unitDemands = new List<UnitDemand>();

	/// <summary>
	/// The home and work offset dictionaries are keyed by int and are not saved.
	/// </summary>
	private Dictionary<int, FloorTileLayerSubLocation> unitHomeOffsetsDict = new Dictionary<int, FloorTileLayerSubLocation>();
	private Dictionary<int, FloorTileLayerSubLocation> unitWorkOffsetsDict = new Dictionary<int, FloorTileLayerSubLocation>();

	/// <summary>
	/// ownedTileCoords and newlyOwnedCoords are saved, but ownedTilesCoordHash is not.
	/// </summary>
	public List<FloorIntVector2> ownedTileCoords = new List<FloorIntVector2>();
	public HashSet<FloorIntVector2> ownedTilesCoordHash = new HashSet<FloorIntVector2>( FloorIntVector2IDComparer.instance );
	/// <summary>
	/// Read only from bundle 750 on; older saves leave it as the empty list it starts with.
	/// </summary>
	public List<FloorIntVector2> newlyOwnedCoords = new List<FloorIntVector2>();

	/// <summary>
	/// Keyed by demand source and then by item, and saved whole.
	/// </summary>
	public Dictionary<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> itemConsumptionStatsDict = 
		new Dictionary<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>>( ItemDemandBaseSourceTypeComparer.instance );

	/// <summary>
	/// Same shape keyed by item category; saved right after the per-item stats.
	/// </summary>
	public Dictionary<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> itemCategoryConsumptionStatsDict =
	new Dictionary<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>>( ItemDemandBaseSourceTypeComparer.instance );

	//* MULTI CONNECTIONS
	public List<TransportConnection> zzz_oldTransportConnections = new List<TransportConnection>();
	public List<TransportConnection> outgoingTransportConnections = new List<TransportConnection>();
	/// <summary>
	/// Filled on load from bundles 537 on with the saved outgoing connection uids; older saves
	/// leave it as the empty array.
	/// </summary>
	private int[] ppOutgoingTransportConnectionUIds = new int[] { };
	public Dictionary<int, int> transportConnectionEntityUidDict = new Dictionary<int, int>(); // old name: transporterIdDict, // <otherEntity.uid, connection.uid>
	/// <summary>
	/// Not saved; only the entity-to-connection uid dictionary above it is.
	/// </summary>
	public Dictionary<int, TransportConnection> transportConnectionUidDict = new Dictionary<int, TransportConnection>();
	public List<TransportConnection> incomingTransportConnections = new List<TransportConnection>();
	private int[] ppIncomingTransportConnectionUIds = new int[] { };

	/// <summary>
	/// The outgoing rule sets are read from bundle 436 on, so older saves leave them as their empty
	/// initial sets.
	/// </summary>
	public HashSet<ItemID> outgoingBannedFullItemTypeIds = new HashSet<ItemID>( ItemIDComparer.instance );
	public HashSet<ItemID> outgoingBannedExceptStorageItemTypeIds = new HashSet<ItemID>( ItemIDComparer.instance );
	public HashSet<ItemID> outgoingDoesntAcceptItemAtAllHash = new HashSet<ItemID>( ItemIDComparer.instance );
	public HashSet<ItemID> outgoingIsBannedExceptForStorageHash = new HashSet<ItemID>( ItemIDComparer.instance );

	/// <summary>
	/// The incoming rule sets are read only from bundle 537 on, so saves from 436 to 536 keep these
	/// empty.
	/// </summary>
	public HashSet<ItemID> incomingBannedFullItemTypeIds = new HashSet<ItemID>( ItemIDComparer.instance );
	public HashSet<ItemID> incomingBannedExceptStorageItemTypeIds = new HashSet<ItemID>( ItemIDComparer.instance );

	public HashSet<ItemID> incomingDoesntAcceptItemAtAllHash = new HashSet<ItemID>( ItemIDComparer.instance );
	public HashSet<ItemID> incomingIsBannedExceptForStorageHash = new HashSet<ItemID>( ItemIDComparer.instance );

	/// <summary>
	/// Saved as is, starting at -1.
	/// </summary>
	private int firstIdleTick = -1;

	/// <summary>
	/// Per-building scratch list, never saved.
	/// </summary>
	private readonly List<FloorTile> affectedTiles = new List<FloorTile>();

	protected HashSet<ItemID> checkedItemTypeIdsHash = new HashSet<ItemID>( ItemIDComparer.instance );
	#endregion


	/// <summary>
	/// Static, so these are shared by every Building instance and never saved.
	/// </summary>
	private static List<BuildingAge> validBuildingAges = new List<BuildingAge>();
	private static List<ItemID> itemTypeIdsProduced = new List<ItemID>();
	private static HashSet<ItemID> itemTypeIdsNeeded = new HashSet<ItemID>( ItemIDComparer.instance );


	/// <summary>
	/// Field order here is the save format; Deserialise reads them back in this same order, so any
	/// new field must go at the end and be gated there by bundle version.
	/// </summary>
	public override int Serialise( byte[] buffer, int offset )
	{
		// Each encoder returns the offset just past what it wrote, so each call continues where
		// the last ended and the value returned is the end of this building's data.
		offset = base.Serialise( buffer, offset );

		offset = DataEncoder.Encode( this.age, buffer, offset );
		offset = DataEncoder.Encode( this.state, buffer, offset );
		// Flags are written as entities; Deserialise reads this slot back into ppFlagUIds.
		offset = DataEncoder.EncodeEntities<Flag>( this.flags, buffer, offset );
		offset = DataEncoder.Encode( this.nearestFlagRouteLength, buffer, offset );
		offset = DataEncoder.EncodeList<FlagItemExport>( this.dueForFlagExportItems, buffer, offset );
		offset = DataEncoder.EncodeList<UnitDeployment>( this.zzz_queuedDeployUnits, buffer, offset );

		// Units are saved by uid only; the three unit lists follow the same pattern of uid array,
		// total count, idle count.
		int count = this.constructionUnits.Count;
		// An empty unit list writes an empty array, which still occupies its slot.
		int[] uIds = new int[count];
		for(int i = 0; i < count; i++)
			uIds[i] = this.constructionUnits[i].uid;
		offset = DataEncoder.Encode( uIds, buffer, offset );
		offset = DataEncoder.Encode( this.totalConstructionUnitCount, buffer, offset );
		offset = DataEncoder.Encode( this.idleConstructionUnitCount, buffer, offset );

		count = this.workerUnits.Count;
		uIds = new int[count];
		for(int i = 0; i < count; i++)
			uIds[i] = this.workerUnits[i].uid;
		offset = DataEncoder.Encode( uIds, buffer, offset );
		offset = DataEncoder.Encode( this.totalWorkerUnitCount, buffer, offset );
		offset = DataEncoder.Encode( this.idleWorkerUnitCount, buffer, offset );

		count = this.utilityUnits.Count;
		uIds = new int[count];
		for(int i = 0; i < count; i++)
			uIds[i] = this.utilityUnits[i].uid;
		offset = DataEncoder.Encode( uIds, buffer, offset );
		offset = DataEncoder.Encode( this.totalUtilityUnitCount, buffer, offset );
		offset = DataEncoder.Encode( this.idleUtilityUnitCount, buffer, offset );

		offset = DataEncoder.Encode( this.isFlipped, buffer, offset );
		offset = DataEncoder.Encode( this.upgradingAge, buffer, offset );
		offset = DataEncoder.Encode( this.startedDestructionTick, buffer, offset );
		// The version markers on these lines are the same numbers Deserialise gates each field on.
		offset = DataEncoder.Encode( this.wasUnderConstructionWhenDestroyed, buffer, offset ); //v292
		offset = DataEncoder.Encode( this.isCaptured, buffer, offset ); //v295
		offset = DataEncoder.Encode( hasWorkerUnitArrived, buffer, offset ); //v301
		offset = DataEncoder.Encode( wasUpgraded, buffer, offset ); //v413
		offset = DataEncoder.Encode( doorways, buffer, offset );

		offset = DataEncoder.EncodeList<FloorIntVector2>( this.ownedTileCoords, buffer, offset );
		offset = DataEncoder.EncodeList<FloorIntVector2>( this.newlyOwnedCoords, buffer, offset );

		// All four idle fields are always written; on read, only isRepairIdle is version gated.
		offset = DataEncoder.Encode( this.firstIdleTick, buffer, offset );
		offset = DataEncoder.Encode( this.isIdle, buffer, offset );
		offset = DataEncoder.Encode( this.isConstructionIdle, buffer, offset );
		offset = DataEncoder.Encode( this.isRepairIdle, buffer, offset );

		offset = DataEncoder.Encode( this.itemConsumptionStatsDict, buffer, offset );

		offset = DataEncoder.Encode( this.itemCategoryConsumptionStatsDict, buffer, offset );
		offset = DataEncoder.Encode( this.isPrioritised, buffer, offset );

		// The flag is raised only around this call, so DevTools checks apply to transport
		// connection encoding alone.
		DevTools.isSerialiseCheckingTransportConnection = true;
		offset = DataEncoder.EncodeIntIntDict( this.transportConnectionEntityUidDict, buffer, offset );
		DevTools.isSerialiseCheckingTransportConnection = false;

		// These lists may hold null entries, so the nullable encoder is used to keep positions
		// intact.
		offset = DataEncoder.EncodeNullableEntityList<Building>( this.exportStorageBuildings, buffer, offset );
		offset = DataEncoder.EncodeNullableEntityList<Building>( this.importStorageBuildings, buffer, offset );



		// Order of the outgoing rules, mirrored by the incoming rules: banned full, banned except
		// storage, allowed full, allowed only storage, doesn't accept, banned except for storage.
		// Deserialise reads them in exactly this order.
		offset = DataEncoder.Encode( this.outgoingBannedFullItemTypeIds, buffer, offset );
		offset = DataEncoder.Encode( this.outgoingBannedExceptStorageItemTypeIds, buffer, offset );
		// The allowed sets may themselves be null, unlike the banned sets, hence EncodeNullable.
		offset = DataEncoder.EncodeNullable( this.outgoingAllowedFullItemTypeIds, buffer, offset );
		offset = DataEncoder.EncodeNullable( this.outgoingAllowedOnlyStorageItemTypeIds, buffer, offset );
		offset = DataEncoder.Encode( this.outgoingDoesntAcceptItemAtAllHash, buffer, offset );
		offset = DataEncoder.Encode( this.outgoingIsBannedExceptForStorageHash, buffer, offset );

		offset = DataEncoder.Encode( this.incomingBannedFullItemTypeIds, buffer, offset );
		offset = DataEncoder.Encode( this.incomingBannedExceptStorageItemTypeIds, buffer, offset );
		offset = DataEncoder.EncodeNullable( this.incomingAllowedFullItemTypeIds, buffer, offset );
		offset = DataEncoder.EncodeNullable( this.incomingAllowedOnlyStorageItemTypeIds, buffer, offset );
		offset = DataEncoder.Encode( this.incomingDoesntAcceptItemAtAllHash, buffer, offset );
		offset = DataEncoder.Encode( this.incomingIsBannedExceptForStorageHash, buffer, offset );


		//* MULTI CONNECTIONS
		offset = DataEncoder.EncodeTransportConnections<TransportConnection>( this.outgoingTransportConnections, buffer, offset );
		offset = DataEncoder.EncodeTransportConnections<TransportConnection>( this.incomingTransportConnections, buffer, offset );

		// The two newest fields; Deserialise reads the proximity boost from 645 and the blessing
		// boost from 1325.
		offset = DataEncoder.Encode( currentProximityBoost, buffer, offset );
		offset = DataEncoder.Encode( currentBlessingBoost, buffer, offset );

		return offset;
	}

	/// <summary>
	/// Reads the fields in Serialise's order and skips, by Game.instance.currentBundleVersion, any
	/// field an older save lacks. That version must already be the save's own. typeId is tested
	/// before base.Deserialise runs, so it has to be set before this is called.
	/// </summary>
	public override int Deserialise( byte[] buffer, int offset )
	{
		// Some legacy building types stored extra data ahead of the base entity block in older
		// saves, so it must be read before base.Deserialise to keep the offset aligned.
		if(this.typeId == BuildingID.Cow_Farm && Game.instance.currentBundleVersion <= 1072)
		{
			// Both farm types keep their legacy uid in the same pdOldEntryStructureUId member.
			offset = DataEncoder.Decode( out pdOldEntryStructureUId, buffer, offset );
		}
		else if(this.typeId == BuildingID.Sheep_Farm && Game.instance.currentBundleVersion <= 1072)
		{
			offset = DataEncoder.Decode( out pdOldEntryStructureUId, buffer, offset );
		}
		else if(this.typeId == BuildingID.Harbour || this.typeId == BuildingID.Harbour_Large)
		{
			// Harbours from bundles before 1079 use the old layout; isOldHarbour marks them so
			// later code can tell which fields were loaded.
			if(Game.instance.currentBundleVersion < 1079)
			{
				isOldHarbour = true;

				// The single marker buoy location only exists in bundles 51 to 537; from 538 on it
				// is replaced by a list of queue buoy locations.
				if(Game.instance.currentBundleVersion >= 51 && Game.instance.currentBundleVersion < 538)
				{
					offset = DataEncoder.DecodeFloorTileLayer( out this.markerBuoyLocation, buffer, offset );
				}

				// Worked through: a harbour from bundle 300 reads the buoy location, one from 700
				// reads the queue buoy list, and one from 40 reads neither.
				if(Game.instance.currentBundleVersion >= 538)
				{
					offset = DataEncoder.DecodeList<BasePortQueueBuoyLocation>( out this.queueBuoyLocations, buffer, offset );
				}

				// Bundles before 444 stored one boat queue; later bundles store a list of queues,
				// decoded into a different field.
				if(Game.instance.currentBundleVersion < 444)
				{
					// A harbour from bundle 400 takes this single-queue branch; one from 500 reads
					// the queue list below.
					offset = DataEncoder.DecodeEntities( out this.ppMarkerBuoyBoatQueueUIds, buffer, offset );
				}
				else
				{
					offset = DataEncoder.DecodeEntities( out this.ppMarkerBuoyBoatQueueListUIds, buffer, offset );
				}
			}
		}
		else if(this.typeId == BuildingID.Small_Train_Station && Game.instance.currentBundleVersion < 1079)
		{
			// The train station prefix has the same 1079 cutoff as the old harbour layout.
			isOldTrainStation = true;
			offset = DataEncoder.Decode( out this.ppDockedTrainUIds, buffer, offset );
		}



		// The base entity data follows any legacy prefix above, whereas Serialise writes the base
		// block first, since current saves never contain the prefix.
		offset = base.Deserialise( buffer, offset );

		offset = DataEncoder.Decode( out this.age, buffer, offset );

		offset = DataEncoder.Decode( out this.state, buffer, offset );

		// Flags, units, doorways, storage buildings and transport connections are read as uids or
		// refs only; the objects are resolved after every entity has been loaded.
		offset = DataEncoder.DecodeEntities( out this.ppFlagUIds, buffer, offset );

		// Every version gate below must match the version in which the field was added to
		// Serialise; reading a field a save lacks shifts every later read.
		if(Game.instance.currentBundleVersion >= 135)
		{
			// Saves before 135 skip this read, leaving nearestFlagRouteLength at its prior value.
			offset = DataEncoder.Decode( out this.nearestFlagRouteLength, buffer, offset );
		}
		offset = DataEncoder.DecodeList<FlagItemExport>( out this.dueForFlagExportItems, buffer, offset );
		offset = DataEncoder.DecodeList<UnitDeployment>( out this.zzz_queuedDeployUnits, buffer, offset );

		// Units come back as uid arrays in pp fields, while the total and idle counts are read
		// straight into their own fields.
		offset = DataEncoder.Decode( out this.ppConstructionUnitUIds, buffer, offset );
		offset = DataEncoder.Decode( out this.totalConstructionUnitCount, buffer, offset );
		offset = DataEncoder.Decode( out this.idleConstructionUnitCount, buffer, offset );

		offset = DataEncoder.Decode( out this.ppWorkerUnitUIds, buffer, offset );
		offset = DataEncoder.Decode( out this.totalWorkerUnitCount, buffer, offset );
		offset = DataEncoder.Decode( out this.idleWorkerUnitCount, buffer, offset );

		offset = DataEncoder.Decode( out this.ppUtilityUnitUIds, buffer, offset );
		offset = DataEncoder.Decode( out this.totalUtilityUnitCount, buffer, offset );
		offset = DataEncoder.Decode( out this.idleUtilityUnitCount, buffer, offset );

		offset = DataEncoder.Decode( out this.isFlipped, buffer, offset );
		offset = DataEncoder.Decode( out this.upgradingAge, buffer, offset );
		offset = DataEncoder.Decode( out this.startedDestructionTick, buffer, offset );
		// Example: a bundle 293 save reads wasUnderConstructionWhenDestroyed but skips isCaptured,
		// hasWorkerUnitArrived and wasUpgraded.
		if(Game.instance.currentBundleVersion >= 292)
		{
			offset = DataEncoder.Decode( out this.wasUnderConstructionWhenDestroyed, buffer, offset );
		}
		if(Game.instance.currentBundleVersion >= 295)
		{
			offset = DataEncoder.Decode( out this.isCaptured, buffer, offset );
		}
		if(Game.instance.currentBundleVersion >= 301)
		{
			offset = DataEncoder.Decode( out this.hasWorkerUnitArrived, buffer, offset );
		}
		if(Game.instance.currentBundleVersion >= 413)
		{
			offset = DataEncoder.Decode( out this.wasUpgraded, buffer, offset );
		}
		offset = DataEncoder.Decode( out this.ppDoorwayRefs, buffer, offset );

		offset = DataEncoder.DecodeList<FloorIntVector2>( out this.ownedTileCoords, buffer, offset );
		// Saves before 750 leave newlyOwnedCoords as its empty initial list.
		if(Game.instance.currentBundleVersion >= 750)
		{
			offset = DataEncoder.DecodeList<FloorIntVector2>( out this.newlyOwnedCoords, buffer, offset );
		}

		offset = DataEncoder.Decode( out this.firstIdleTick, buffer, offset );
		offset = DataEncoder.Decode( out this.isIdle, buffer, offset );
		offset = DataEncoder.Decode( out this.isConstructionIdle, buffer, offset );
		if(Game.instance.currentBundleVersion >= 433)
		{
			offset = DataEncoder.Decode( out this.isRepairIdle, buffer, offset );
		}

		offset = DataEncoder.Decode( out this.itemConsumptionStatsDict, buffer, offset );

		offset = DataEncoder.Decode( out this.itemCategoryConsumptionStatsDict, buffer, offset );

		// Before 304, isPrioritised keeps its prior value.
		if(Game.instance.currentBundleVersion >= 304)
		{
			offset = DataEncoder.Decode( out this.isPrioritised, buffer, offset );
		}

		// Connections were first stored as full objects in one list (358 to 536); from 537 on they
		// are split into outgoing and incoming uid lists read below.
		if(Game.instance.currentBundleVersion >= 358)
		{
			//* MULTI CONNECTIONS
			if(Game.instance.currentBundleVersion < 537)
			{
				offset = DataEncoder.DecodeExtList<TransportConnection>( out this.zzz_oldTransportConnections, buffer, offset );
			}

			// The entity-to-connection uid dictionary is present in every bundle from 358 on,
			// whichever connection layout comes before it.
			offset = DataEncoder.DecodeIntIntDict( out this.transportConnectionEntityUidDict, buffer, offset );
		}

		if(Game.instance.currentBundleVersion >= 424)
		{
			// Export storage starts at 424 and import storage at 445, so a bundle 430 save reads
			// only the export list.
			offset = DataEncoder.DecodeNullableEntityList( out this.ppExportStorageBuildingUIds, buffer, offset );
		}

		if(Game.instance.currentBundleVersion >= 445)
		{
			offset = DataEncoder.DecodeNullableEntityList( out this.ppImportStorageBuildingUIds, buffer, offset );
		}

		if(Game.instance.currentBundleVersion >= 436)
		{
			offset = DataEncoder.Decode( out this.outgoingBannedFullItemTypeIds, buffer, offset );
			offset = DataEncoder.Decode( out this.outgoingBannedExceptStorageItemTypeIds, buffer, offset );
			offset = DataEncoder.DecodeNullable( out this.outgoingAllowedFullItemTypeIds, buffer, offset );
			offset = DataEncoder.DecodeNullable( out this.outgoingAllowedOnlyStorageItemTypeIds, buffer, offset );
			offset = DataEncoder.Decode( out this.outgoingDoesntAcceptItemAtAllHash, buffer, offset );
			offset = DataEncoder.Decode( out this.outgoingIsBannedExceptForStorageHash, buffer, offset );
		}

		// Incoming bans share their threshold with the split connection lists; bundles 436 to 536
		// carry outgoing bans only.
		if(Game.instance.currentBundleVersion >= 537)
		{
			offset = DataEncoder.Decode( out this.incomingBannedFullItemTypeIds, buffer, offset );
			offset = DataEncoder.Decode( out this.incomingBannedExceptStorageItemTypeIds, buffer, offset );
			offset = DataEncoder.DecodeNullable( out this.incomingAllowedFullItemTypeIds, buffer, offset );
			offset = DataEncoder.DecodeNullable( out this.incomingAllowedOnlyStorageItemTypeIds, buffer, offset );
			offset = DataEncoder.Decode( out this.incomingDoesntAcceptItemAtAllHash, buffer, offset );
			offset = DataEncoder.Decode( out this.incomingIsBannedExceptForStorageHash, buffer, offset );
		}

		// Same 537 threshold as the incoming rules, but a separate block because the rule sets
		// come before the connection lists in the format.
		if(Game.instance.currentBundleVersion >= 537)
		{
			//* MULTI CONNECTIONS
			offset = DataEncoder.DecodeTransportConnections( out this.ppOutgoingTransportConnectionUIds, buffer, offset );
			offset = DataEncoder.DecodeTransportConnections( out this.ppIncomingTransportConnectionUIds, buffer, offset );
		}

		if(Game.instance.currentBundleVersion >= 645)
		{
			offset = DataEncoder.Decode( out this.currentProximityBoost, buffer, offset );
		}
		// Saves before 1325 leave currentBlessingBoost at its prior value.
		if(Game.instance.currentBundleVersion >= 1325)
		{
			offset = DataEncoder.Decode( out this.currentBlessingBoost, buffer, offset );
		}

		// Bundles before 1146 did not record flag owner buildings, so they are rebuilt after
		// deserialisation.
		if(Game.instance.currentBundleVersion < 1146)
		{
			shouldAddFlagOwnerBuildingsOnPostDes = true;
		}

		return offset;
	}
}
