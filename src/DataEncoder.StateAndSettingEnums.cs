/*
 * Converts the game's enums to and from a byte buffer by casting each one to a primitive and
 * delegating to the class's byte or int Encode and Decode overloads. Each method returns the
 * offset handed back by the primitive overload it calls, so callers thread one offset through a
 * chain of calls. Nothing in the buffer records which enum or which width sits at a position, so a
 * reader must call the matching overloads in the same order the writer used. Most enums travel as
 * a byte. KeyCode, BridgeID, two LimitedReason/TemporaryStorageMode types and most GameSetting
 * enums travel as an int.
 */
using System;
using UnityEngine;

public partial class DataEncoder
{
	/// <summary>
	/// Reads one value through the byte overload and casts it to Item.Category. The returned offset
	/// is whatever Decode(out byte) returns, so the caller's next read starts right after this
	/// value.
	/// </summary>
	public static int Decode(out Item.Category category, byte[] buffer, int offset)
	{
		// The zero is overwritten by the out call; it only gives the local a value before the
		// call.
		byte value = 0;
		// Reassigning the parameter lets the method return the advanced offset without a second
		// local.
		offset = Decode(out value, buffer, offset);
		// A byte with no named Item.Category member still casts without an exception and yields an
		// enum holding that raw number, so callers that switch on the result need a default
		// branch.
		category = (Item.Category)value;
		return offset;
	}

	/// <summary>
	/// Casts the enum to byte, so only its low eight bits are stored. In an unchecked context a
	/// member numbered 300 would be written as 44 (300 − 256) and read back as 44.
	/// </summary>
	public static int Encode(Flora.Category category, byte[] buffer, int offset)
	{
		// The width here must match the width used by the Decode overload for Flora.Category.
		// Changing one side without the other shifts every later read in the same buffer.
		return Encode((byte)category, buffer, offset);
	}

	/// <summary>
	/// Mirror of the Encode above. Decoding a stored 3 gives (Flora.Category)3, whether or not a
	/// member with that number exists.
	/// </summary>
	public static int Decode(out Flora.Category category, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		category = (Flora.Category)value;
		return offset;
	}

	/// <summary>
	/// Same byte-sized round trip as Flora.Category. The palette category and the category are
	/// separate overloads, so overload resolution picks the right cast from the argument's static
	/// type.
	/// </summary>
	public static int Encode(Flora.ColourPaletteCategory category, byte[] buffer, int offset)
	{
		return Encode((byte)category, buffer, offset);
	}

	/// <summary>
	/// Reads the byte written by the Encode above and restores the palette category. It consumes
	/// the same width the writer produced.
	/// </summary>
	public static int Decode(out Flora.ColourPaletteCategory category, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		category = (Flora.ColourPaletteCategory)value;
		return offset;
	}

	/// <summary>
	/// Stores the placement limitation reason as a single byte value. The matching Decode must come
	/// at the same point in the read sequence.
	/// </summary>
	public static int Encode(AI2BuildingPlacementSpec.LimitedReason category, byte[] buffer, int offset)
	{
		return Encode((byte)category, buffer, offset);
	}

	/// <summary>
	/// Restores the limitation reason from one byte. Values outside the enum's members pass through
	/// unchanged rather than failing.
	/// </summary>
	public static int Decode(out AI2BuildingPlacementSpec.LimitedReason category, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		category = (AI2BuildingPlacementSpec.LimitedReason)value;
		return offset;
	}

	/// <summary>
	/// The parameter is named consumptionRate but follows the same cast-and-delegate rule as every
	/// other byte enum here.
	/// </summary>
	public static int Encode(EntityEnergyConsumptionData.ConsumptionRate consumptionRate, byte[] buffer, int offset)
	{
		return Encode((byte)consumptionRate, buffer, offset);
	}

	/// <summary>
	/// Decodes into the out parameter only after the inner read returns, so on an exception from
	/// the inner call the caller's variable keeps no partial value.
	/// </summary>
	public static int Decode(out EntityEnergyConsumptionData.ConsumptionRate consumptionRate, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		consumptionRate = (EntityEnergyConsumptionData.ConsumptionRate)value;
		return offset;
	}

	/// <summary>
	/// ItemDemandBase has two enums, Type and SourceType, each with its own pair of overloads.
	/// Passing one where the other is expected is a compile error, not a silent mix-up.
	/// </summary>
	public static int Encode(ItemDemandBase.Type type, byte[] buffer, int offset)
	{
		return Encode((byte)type, buffer, offset);
	}

	/// <summary>
	/// Reads a demand Type as a byte. For example, a stored 2 comes back as (ItemDemandBase.Type)2.
	/// </summary>
	public static int Decode(out ItemDemandBase.Type type, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		type = (ItemDemandBase.Type)value;
		return offset;
	}

	/// <summary>
	/// Relationship status is written as one byte via the byte overload.
	/// </summary>
	public static int Encode(PlayerRelationship.Status status, byte[] buffer, int offset)
	{
		return Encode((byte)status, buffer, offset);
	}

	/// <summary>
	/// Reverses the Encode above. The offset returned is the one the byte reader advanced to.
	/// </summary>
	public static int Decode(out PlayerRelationship.Status status, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		status = (PlayerRelationship.Status)value;
		return offset;
	}

	/// <summary>
	/// SourceType uses the same byte width as Type. The two are still distinct on the wire only by
	/// their position in the sequence.
	/// </summary>
	public static int Encode(ItemDemandBase.SourceType type, byte[] buffer, int offset)
	{
		return Encode((byte)type, buffer, offset);
	}

	/// <summary>
	/// Reads a SourceType back from the byte at the current offset.
	/// </summary>
	public static int Decode(out ItemDemandBase.SourceType type, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		type = (ItemDemandBase.SourceType)value;
		return offset;
	}

	/// <summary>
	/// A resource ID is stored through the byte overload. In an unchecked context, any member
	/// numbered 256 or higher would wrap to its value minus 256.
	/// </summary>
	public static int Encode(NaturalResourceID id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Rebuilds the NaturalResourceID from the stored byte with a plain cast and performs no range
	/// check.
	/// </summary>
	public static int Decode(out NaturalResourceID id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (NaturalResourceID)value;
		return offset;
	}

	/// <summary>
	/// A miscellaneous category from Game is written as a byte.
	/// </summary>
	public static int Encode(Game.MiscellaneousCategory id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the category byte and casts it back to Game.MiscellaneousCategory.
	/// </summary>
	public static int Decode(out Game.MiscellaneousCategory id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (Game.MiscellaneousCategory)value;
		return offset;
	}

	/// <summary>
	/// The seasonal setting shares the byte width used by most other enums in this class.
	/// </summary>
	public static int Encode(ProjectRomeUser.SeasonalSetting id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Restores the seasonal setting. A stored value with no named member survives as its raw
	/// number.
	/// </summary>
	public static int Decode(out ProjectRomeUser.SeasonalSetting id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (ProjectRomeUser.SeasonalSetting)value;
		return offset;
	}

	/// <summary>
	/// The difficulty is written as a byte.
	/// </summary>
	public static int Encode(ScenarioDifficulty id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the difficulty byte. A reader must reach this call at the same offset where the writer
	/// called the Encode above.
	/// </summary>
	public static int Decode(out ScenarioDifficulty id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (ScenarioDifficulty)value;
		return offset;
	}

	/// <summary>
	/// The log entry type is cast to byte before writing.
	/// </summary>
	public static int Encode(BuildingMilitaryInteractionLogEntry.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the log entry type back from one byte.
	/// </summary>
	public static int Decode(out BuildingMilitaryInteractionLogEntry.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingMilitaryInteractionLogEntry.Type)value;
		return offset;
	}

	/// <summary>
	/// The AI job type is encoded as a byte.
	/// </summary>
	public static int Encode(AILogic.JobType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the AI job type with a plain cast from the byte read.
	/// </summary>
	public static int Decode(out AILogic.JobType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (AILogic.JobType)value;
		return offset;
	}

	/// <summary>
	/// The map-generation enums from here down to FishAmountType all use byte width. A settings
	/// block written with them must be read back with the same sequence of overloads.
	/// </summary>
	public static int Encode(MapGenerationSettings.SizeType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the map size type from the byte at the offset.
	/// </summary>
	public static int Decode(out MapGenerationSettings.SizeType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MapGenerationSettings.SizeType)value;
		return offset;
	}

	/// <summary>
	/// The water amount type is written as a byte.
	/// </summary>
	public static int Encode(MapGenerationSettings.WaterAmountType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Restores the water amount type from its byte.
	/// </summary>
	public static int Decode(out MapGenerationSettings.WaterAmountType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MapGenerationSettings.WaterAmountType)value;
		return offset;
	}

	/// <summary>
	/// The natural resource amount type is stored as a byte.
	/// </summary>
	public static int Encode(MapGenerationSettings.NaturalResourceAmountType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads back the natural resource amount type.
	/// </summary>
	public static int Decode(out MapGenerationSettings.NaturalResourceAmountType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MapGenerationSettings.NaturalResourceAmountType)value;
		return offset;
	}

	/// <summary>
	/// The coastal rocks amount type is encoded as a byte.
	/// </summary>
	public static int Encode(MapGenerationSettings.CoastalRocksAmountType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the coastal rocks amount type from the byte read.
	/// </summary>
	public static int Decode(out MapGenerationSettings.CoastalRocksAmountType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MapGenerationSettings.CoastalRocksAmountType)value;
		return offset;
	}

	/// <summary>
	/// The runestone amount type is written as a byte.
	/// </summary>
	public static int Encode(MapGenerationSettings.RunestoneAmountType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the runestone amount type back.
	/// </summary>
	public static int Decode(out MapGenerationSettings.RunestoneAmountType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MapGenerationSettings.RunestoneAmountType)value;
		return offset;
	}

	/// <summary>
	/// The tree amount type is written as a byte.
	/// </summary>
	public static int Encode(MapGenerationSettings.TreeAmountType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Restores the tree amount type from one byte.
	/// </summary>
	public static int Decode(out MapGenerationSettings.TreeAmountType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MapGenerationSettings.TreeAmountType)value;
		return offset;
	}

	/// <summary>
	/// The fish amount type is written as a byte.
	/// </summary>
	public static int Encode(MapGenerationSettings.FishAmountType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the fish amount type back from one byte.
	/// </summary>
	public static int Decode(out MapGenerationSettings.FishAmountType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MapGenerationSettings.FishAmountType)value;
		return offset;
	}

	/// <summary>
	/// This per-tile fog state is byte-sized, while the game-wide GameSettingFogOfWar further down
	/// travels as an int. The two are different enums and are not interchangeable on the wire.
	/// </summary>
	public static int Encode(FloorTile.FogOfWar id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads one tile's fog state back from a byte.
	/// </summary>
	public static int Decode(out FloorTile.FogOfWar id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (FloorTile.FogOfWar)value;
		return offset;
	}

	/// <summary>
	/// The tile layer detail type is stored as a byte.
	/// </summary>
	public static int Encode(FloorTileLayer.DetailType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the detail type with a plain cast from the byte read.
	/// </summary>
	public static int Decode(out FloorTileLayer.DetailType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (FloorTileLayer.DetailType)value;
		return offset;
	}

	/// <summary>
	/// The scenario ID travels as one byte, so in an unchecked context only its low eight bits
	/// survive the round trip.
	/// </summary>
	public static int Encode(ScenarioID id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the scenario ID back from one byte.
	/// </summary>
	public static int Decode(out ScenarioID id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (ScenarioID)value;
		return offset;
	}

	/// <summary>
	/// The tutorial dialogue ID is written as a byte.
	/// </summary>
	public static int Encode(TutorialDialogueID id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Restores the dialogue ID from the stored byte.
	/// </summary>
	public static int Decode(out TutorialDialogueID id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (TutorialDialogueID)value;
		return offset;
	}

	/// <summary>
	/// The tutorial action type is written as a byte.
	/// </summary>
	public static int Encode(TutorialActionType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the tutorial action type.
	/// </summary>
	public static int Decode(out TutorialActionType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (TutorialActionType)value;
		return offset;
	}

	/// <summary>
	/// SupplyState and ConsumptionRate from EntityEnergyConsumptionData both use byte width, but
	/// each needs its own overload call in the correct position.
	/// </summary>
	public static int Encode(EntityEnergyConsumptionData.SupplyState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the supply state back from one byte.
	/// </summary>
	public static int Decode(out EntityEnergyConsumptionData.SupplyState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (EntityEnergyConsumptionData.SupplyState)value;
		return offset;
	}

	/// <summary>
	/// The tech category is written as a byte.
	/// </summary>
	public static int Encode(TechCategory id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the tech category from the byte at the offset.
	/// </summary>
	public static int Decode(out TechCategory id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (TechCategory)value;
		return offset;
	}

	/// <summary>
	/// The dirty type is cast to byte. If the enum is used as bit flags, an unchecked byte cast
	/// keeps only flag bits 0–7.
	/// </summary>
	public static int Encode(EntityDirtyType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Restores the dirty type. Any combination of bits stored in the byte comes back as that same
	/// numeric value.
	/// </summary>
	public static int Decode(out EntityDirtyType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (EntityDirtyType)value;
		return offset;
	}

	/// <summary>
	/// The water content ID is written as a byte.
	/// </summary>
	public static int Encode(WaterContentID id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the water content ID back.
	/// </summary>
	public static int Decode(out WaterContentID id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (WaterContentID)value;
		return offset;
	}

	/// <summary>
	/// The design mode from Game is written as a byte.
	/// </summary>
	public static int Encode(Game.DesignMode id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the design mode back from its byte.
	/// </summary>
	public static int Decode(out Game.DesignMode id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (Game.DesignMode)value;
		return offset;
	}

	/// <summary>
	/// The spend weighting type is stored as a byte.
	/// </summary>
	public static int Encode(AIEnergySpendWeighting.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the spend weighting type.
	/// </summary>
	public static int Decode(out AIEnergySpendWeighting.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (AIEnergySpendWeighting.Type)value;
		return offset;
	}

	/// <summary>
	/// The points data type is written as a byte.
	/// </summary>
	public static int Encode(PlayerPointsData.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the points data type back.
	/// </summary>
	public static int Decode(out PlayerPointsData.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (PlayerPointsData.Type)value;
		return offset;
	}

	/// <summary>
	/// The neighbour status is written as a byte.
	/// </summary>
	public static int Encode(FloorTileLayer.NeighbourStatus id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the neighbour status from the byte at the offset.
	/// </summary>
	public static int Decode(out FloorTileLayer.NeighbourStatus id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (FloorTileLayer.NeighbourStatus)value;
		return offset;
	}

	/// <summary>
	/// The advice type is written as a byte.
	/// </summary>
	public static int Encode(AdviceType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the advice type back.
	/// </summary>
	public static int Decode(out AdviceType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (AdviceType)value;
		return offset;
	}

	/// <summary>
	/// The dock state is written as a byte.
	/// </summary>
	public static int Encode(BoatYardDock.State id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Restores the dock state from one byte.
	/// </summary>
	public static int Decode(out BoatYardDock.State id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BoatYardDock.State)value;
		return offset;
	}

	/// <summary>
	/// The trade terminal and allied trade terminal each have their own ShipState enum and their
	/// own overload pair, even though both use byte width.
	/// </summary>
	public static int Encode(BuildingTradeTerminalData.ShipState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the trade terminal ship state.
	/// </summary>
	public static int Decode(out BuildingTradeTerminalData.ShipState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingTradeTerminalData.ShipState)value;
		return offset;
	}

	/// <summary>
	/// The allied terminal ship state is written as a byte.
	/// </summary>
	public static int Encode(BuildingAlliedTradeTerminalData.ShipState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the allied terminal ship state back from its byte.
	/// </summary>
	public static int Decode(out BuildingAlliedTradeTerminalData.ShipState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingAlliedTradeTerminalData.ShipState)value;
		return offset;
	}

	/// <summary>
	/// The construction state is written as a byte.
	/// </summary>
	public static int Encode(BuildingConstructionData.State id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the construction state.
	/// </summary>
	public static int Decode(out BuildingConstructionData.State id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingConstructionData.State)value;
		return offset;
	}

	/// <summary>
	/// The deconstruction state is written as a byte.
	/// </summary>
	public static int Encode(BuildingDeconstructionData.State id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the deconstruction state back.
	/// </summary>
	public static int Decode(out BuildingDeconstructionData.State id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingDeconstructionData.State)value;
		return offset;
	}

	/// <summary>
	/// The selling rule, supply rule and purchase order types below all use byte width.
	/// </summary>
	public static int Encode(BuildingTradeTerminalSellingRule.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the selling rule type from one byte.
	/// </summary>
	public static int Decode(out BuildingTradeTerminalSellingRule.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingTradeTerminalSellingRule.Type)value;
		return offset;
	}

	/// <summary>
	/// The supply rule type is written as a byte.
	/// </summary>
	public static int Encode(BuildingTradeTerminalSupplyRule.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the supply rule type.
	/// </summary>
	public static int Decode(out BuildingTradeTerminalSupplyRule.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingTradeTerminalSupplyRule.Type)value;
		return offset;
	}

	/// <summary>
	/// The purchase order type is written as a byte.
	/// </summary>
	public static int Encode(BuildingTradeTerminalPurchaseOrder.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the purchase order type back.
	/// </summary>
	public static int Decode(out BuildingTradeTerminalPurchaseOrder.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingTradeTerminalPurchaseOrder.Type)value;
		return offset;
	}

	/// <summary>
	/// The contribution rule type is written as a byte.
	/// </summary>
	public static int Encode(BuildingAlliedTradeTerminalContributionRule.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the contribution rule type.
	/// </summary>
	public static int Decode(out BuildingAlliedTradeTerminalContributionRule.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingAlliedTradeTerminalContributionRule.Type)value;
		return offset;
	}

	/// <summary>
	/// The withdrawal order type is written as a byte.
	/// </summary>
	public static int Encode(BuildingAlliedTradeTerminalWithdrawalOrder.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the withdrawal order type back.
	/// </summary>
	public static int Decode(out BuildingAlliedTradeTerminalWithdrawalOrder.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingAlliedTradeTerminalWithdrawalOrder.Type)value;
		return offset;
	}

	/// <summary>
	/// The exchange request type is written as a byte.
	/// </summary>
	public static int Encode(BuildingResourceExchangeRequest.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the exchange request type from its byte.
	/// </summary>
	public static int Decode(out BuildingResourceExchangeRequest.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingResourceExchangeRequest.Type)value;
		return offset;
	}

	/// <summary>
	/// The contract status is written as a byte.
	/// </summary>
	public static int Encode(MarketContract.Status id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the contract status back.
	/// </summary>
	public static int Decode(out MarketContract.Status id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (MarketContract.Status)value;
		return offset;
	}

	/// <summary>
	/// The trader reputation is written as a byte.
	/// </summary>
	public static int Encode(TraderReputation id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the trader reputation.
	/// </summary>
	public static int Decode(out TraderReputation id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (TraderReputation)value;
		return offset;
	}

	/// <summary>
	/// The trade terminal worker action type is written as a byte.
	/// </summary>
	public static int Encode(TraderTerminalWorkerAction.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the worker action type back.
	/// </summary>
	public static int Decode(out TraderTerminalWorkerAction.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (TraderTerminalWorkerAction.Type)value;
		return offset;
	}

	/// <summary>
	/// The allied terminal worker action type is written as a byte.
	/// </summary>
	public static int Encode(AlliedTradeTerminalWorkerAction.Type id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the allied worker action type.
	/// </summary>
	public static int Decode(out AlliedTradeTerminalWorkerAction.Type id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (AlliedTradeTerminalWorkerAction.Type)value;
		return offset;
	}

	/// <summary>
	/// The repair, attack and capture states of BuildingMilitaryData are three separate byte
	/// fields. A reader must decode them in the same order they were written.
	/// </summary>
	public static int Encode(BuildingMilitaryData.RepairState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the repair state back from one byte.
	/// </summary>
	public static int Decode(out BuildingMilitaryData.RepairState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingMilitaryData.RepairState)value;
		return offset;
	}

	/// <summary>
	/// The attack state is written as a byte.
	/// </summary>
	public static int Encode(BuildingMilitaryData.AttackState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the attack state.
	/// </summary>
	public static int Decode(out BuildingMilitaryData.AttackState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingMilitaryData.AttackState)value;
		return offset;
	}

	/// <summary>
	/// The capture state is written as a byte.
	/// </summary>
	public static int Encode(BuildingMilitaryData.CaptureState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the capture state back.
	/// </summary>
	public static int Decode(out BuildingMilitaryData.CaptureState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingMilitaryData.CaptureState)value;
		return offset;
	}

	/// <summary>
	/// The validity result type is written as a byte.
	/// </summary>
	public static int Encode(ValidityResultType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the validity result type.
	/// </summary>
	public static int Decode(out ValidityResultType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (ValidityResultType)value;
		return offset;
	}

	/// <summary>
	/// The research project state is written as a byte.
	/// </summary>
	public static int Encode(BuildingTechResearchProject.State id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the research project state back.
	/// </summary>
	public static int Decode(out BuildingTechResearchProject.State id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingTechResearchProject.State)value;
		return offset;
	}

	/// <summary>
	/// The track state is written as a byte.
	/// </summary>
	public static int Encode(Track.State state, byte[] buffer, int offset)
	{
		return Encode((byte)state, buffer, offset);
	}

	/// <summary>
	/// Decodes the track state from the byte at the offset.
	/// </summary>
	public static int Decode(out Track.State state, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		state = (Track.State)value;
		return offset;
	}

	/// <summary>
	/// The position change mode is written as a byte.
	/// </summary>
	public static int Encode(Item.PositionChangeMode mode, byte[] buffer, int offset)
	{
		return Encode((byte)mode, buffer, offset);
	}

	/// <summary>
	/// Reads the position change mode back.
	/// </summary>
	public static int Decode(out Item.PositionChangeMode mode, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		mode = (Item.PositionChangeMode)value;
		return offset;
	}

	/// <summary>
	/// BaseBoatYard and BuildingBoatyardDocksData each have a distinct ProductionState enum. Both
	/// use byte width.
	/// </summary>
	public static int Encode(BaseBoatYard.ProductionState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the base boat yard production state.
	/// </summary>
	public static int Decode(out BaseBoatYard.ProductionState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BaseBoatYard.ProductionState)value;
		return offset;
	}

	/// <summary>
	/// The docks production state is written as a byte.
	/// </summary>
	public static int Encode(BuildingBoatyardDocksData.ProductionState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the docks production state.
	/// </summary>
	public static int Decode(out BuildingBoatyardDocksData.ProductionState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingBoatyardDocksData.ProductionState)value;
		return offset;
	}

	/// <summary>
	/// The structure state is written as a byte.
	/// </summary>
	public static int Encode(Structure.State state, byte[] buffer, int offset)
	{
		return Encode((byte)state, buffer, offset);
	}

	/// <summary>
	/// Reads the structure state back.
	/// </summary>
	public static int Decode(out Structure.State state, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		state = (Structure.State)value;
		return offset;
	}

	/// <summary>
	/// The boat target mode is written as a byte.
	/// </summary>
	public static int Encode(TransportBoat.TargetMode state, byte[] buffer, int offset)
	{
		return Encode((byte)state, buffer, offset);
	}

	/// <summary>
	/// Decodes the boat target mode.
	/// </summary>
	public static int Decode(out TransportBoat.TargetMode state, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		state = (TransportBoat.TargetMode)value;
		return offset;
	}

	/// <summary>
	/// The demand urgency is written as a byte.
	/// </summary>
	public static int Encode(ItemDemandUrgency id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the demand urgency back.
	/// </summary>
	public static int Decode(out ItemDemandUrgency id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (ItemDemandUrgency)value;
		return offset;
	}

	/// <summary>
	/// The medal type is written as a byte.
	/// </summary>
	public static int Encode(VictoryMedalType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the medal type.
	/// </summary>
	public static int Decode(out VictoryMedalType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (VictoryMedalType)value;
		return offset;
	}

	/// <summary>
	/// Player.GameplayState and Team.GameplayState have separate overloads that share byte width.
	/// </summary>
	public static int Encode(Player.GameplayState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads a player's gameplay state back from one byte.
	/// </summary>
	public static int Decode(out Player.GameplayState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (Player.GameplayState)value;
		return offset;
	}

	/// <summary>
	/// The team gameplay state is written as a byte.
	/// </summary>
	public static int Encode(Team.GameplayState id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the team gameplay state.
	/// </summary>
	public static int Decode(out Team.GameplayState id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (Team.GameplayState)value;
		return offset;
	}

	/// <summary>
	/// The save game type is written as a byte.
	/// </summary>
	public static int Encode(SaveGameMeta.GameType id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads the save game type back.
	/// </summary>
	public static int Decode(out SaveGameMeta.GameType id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (SaveGameMeta.GameType)value;
		return offset;
	}

	/// <summary>
	/// The hotkey ID is byte-sized, while the KeyCode bound to it below uses int width.
	/// </summary>
	public static int Encode(HotKeyID id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the hotkey ID.
	/// </summary>
	public static int Decode(out HotKeyID id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (HotKeyID)value;
		return offset;
	}

	/// <summary>
	/// UnityEngine.KeyCode has members above 255, such as Mouse0 = 323, so this overload casts to
	/// int. A byte would wrap 323 to 67.
	/// </summary>
	public static int Encode(KeyCode id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads an int and casts it to KeyCode. This consumes the int overload's width, not the byte
	/// width used by the enums above.
	/// </summary>
	public static int Decode(out KeyCode id, byte[] buffer, int offset)
	{
		// The local is an int here, so the call below resolves to the int-reading Decode overload.
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (KeyCode)value;
		return offset;
	}

	/// <summary>
	/// This limitation reason is written as an int, unlike AI2BuildingPlacementSpec.LimitedReason,
	/// which uses a byte.
	/// </summary>
	public static int Encode(AIPotentialSheepFarmLocation.LimitedReason id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads an int and casts it to the sheep farm limitation reason.
	/// </summary>
	public static int Decode(out AIPotentialSheepFarmLocation.LimitedReason id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (AIPotentialSheepFarmLocation.LimitedReason)value;
		return offset;
	}

	/// <summary>
	/// The temporary storage mode is written as an int.
	/// </summary>
	public static int Encode(BuildingStorageData.TemporaryStorageMode id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the storage mode from an int-width value.
	/// </summary>
	public static int Decode(out BuildingStorageData.TemporaryStorageMode id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BuildingStorageData.TemporaryStorageMode)value;
		return offset;
	}

	/// <summary>
	/// The game-wide fog setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingFogOfWar id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads the fog setting as an int.
	/// </summary>
	public static int Decode(out GameSettingFogOfWar id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingFogOfWar)value;
		return offset;
	}

	/// <summary>
	/// Unlike the neighbouring GameSetting enums, this one is cast to byte. Its Decode must read a
	/// byte too, or every later read in the sequence is shifted.
	/// </summary>
	public static int Encode(GameSettingMapHiddenNaturalResourceTypeVisible id, byte[] buffer, int offset)
	{
		return Encode((byte)id, buffer, offset);
	}

	/// <summary>
	/// Reads a byte, matching the Encode above rather than the int width of the other settings.
	/// </summary>
	public static int Decode(out GameSettingMapHiddenNaturalResourceTypeVisible id, byte[] buffer, int offset)
	{
		byte value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingMapHiddenNaturalResourceTypeVisible)value;
		return offset;
	}

	/// <summary>
	/// From here to GameSettingAI, each setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingTechResearch id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads the tech research setting as an int.
	/// </summary>
	public static int Decode(out GameSettingTechResearch id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingTechResearch)value;
		return offset;
	}

	/// <summary>
	/// The territory setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingTerritory id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the territory setting from an int.
	/// </summary>
	public static int Decode(out GameSettingTerritory id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingTerritory)value;
		return offset;
	}

	/// <summary>
	/// The market setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingMarket id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads the market setting back.
	/// </summary>
	public static int Decode(out GameSettingMarket id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingMarket)value;
		return offset;
	}

	/// <summary>
	/// The free construction setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingFreeConstruction id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the free construction setting.
	/// </summary>
	public static int Decode(out GameSettingFreeConstruction id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingFreeConstruction)value;
		return offset;
	}

	/// <summary>
	/// The free land routes setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingFreeLandRoutes id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads the free land routes setting back.
	/// </summary>
	public static int Decode(out GameSettingFreeLandRoutes id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingFreeLandRoutes)value;
		return offset;
	}

	/// <summary>
	/// The unlimited space ports setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingUnlimitedSpacePorts id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the unlimited space ports setting.
	/// </summary>
	public static int Decode(out GameSettingUnlimitedSpacePorts id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingUnlimitedSpacePorts)value;
		return offset;
	}

	/// <summary>
	/// The unlimited monuments setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingUnlimitedMonuments id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads the unlimited monuments setting back.
	/// </summary>
	public static int Decode(out GameSettingUnlimitedMonuments id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingUnlimitedMonuments)value;
		return offset;
	}

	/// <summary>
	/// The DLC1 enabled setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingDLC1Enabled id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the DLC1 enabled setting.
	/// </summary>
	public static int Decode(out GameSettingDLC1Enabled id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingDLC1Enabled)value;
		return offset;
	}

	/// <summary>
	/// The unrestricted elevated rail setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingUnrestrictedElevatedRail id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads the elevated rail setting back.
	/// </summary>
	public static int Decode(out GameSettingUnrestrictedElevatedRail id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingUnrestrictedElevatedRail)value;
		return offset;
	}

	/// <summary>
	/// The free resource creation setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingFreeResourceCreation id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Decodes the free resource creation setting.
	/// </summary>
	public static int Decode(out GameSettingFreeResourceCreation id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingFreeResourceCreation)value;
		return offset;
	}

	/// <summary>
	/// The AI setting is written as an int.
	/// </summary>
	public static int Encode(GameSettingAI id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads the AI setting back from an int.
	/// </summary>
	public static int Decode(out GameSettingAI id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (GameSettingAI)value;
		return offset;
	}

	/// <summary>
	/// The bridge ID is written as an int, so values above 255 keep their full number.
	/// </summary>
	public static int Encode(BridgeID id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	/// <summary>
	/// Reads an int and casts it to BridgeID.
	/// </summary>
	public static int Decode(out BridgeID id, byte[] buffer, int offset)
	{
		int value = 0;
		offset = Decode(out value, buffer, offset);
		id = (BridgeID)value;
		return offset;
	}

	/// <summary>
	/// Narrows to byte first and then widens to int. The value takes int width in the buffer but is
	/// limited to 0–255. In an unchecked context, a member numbered 260 is stored as 4, and 7 is
	/// stored as 7.
	/// </summary>
	public static int Encode(ScenarioGame.Type id, byte[] buffer, int offset)
	{
		return Encode((int)(byte)id, buffer, offset);
	}
}
