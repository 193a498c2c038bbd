/*
 * Maps game enums and entity identifiers to display text. Each lookup builds a localization key
 * from a fixed prefix and the value's integer form, then reads it from the I2 Localization source
 * through GetLocalizedText, which marks missing keys with a leading "!". Entity-level overloads
 * first switch on EntityInfo.Type and cast a byte or packed id to the matching enum before
 * reaching those per-enum lookups. InitLocalization prepares the data they read: it loads the base
 * and optional extra CSV files, limits enabled languages to
 * ChooseLanguageWindow.validLanguageCodes, then imports an optional user translations.csv. Keys
 * embed numeric enum values, so renumbering an enum changes the text it shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

using Steamworks;


/// <summary>
/// All members are static, and the only state the class keeps is the cached double newline used by
/// GetTutorialDialogue.
/// </summary>
public class Lexicon
{
	/// <summary>
	/// Values are numbered by position from CITIZENS = 0, and those numbers go into the HelpTitle_,
	/// HelpPanel_ and Help_ keys, so CITIZENS reads HelpTitle_0_Name. Inserting or reordering
	/// members shifts every later key, so new entries belong at the end.
	/// </summary>
	public enum HelpType
    {
        CITIZENS,
        ENERGY,
        TRAIN_STOPS,
		PRODUCTION_CONTROL,
		TECH_PANEL,
        GLOBAL_INVENTORY,
        TRANSPORT_PRIORITY,
        RESIDENCE_BALANCE,
        CLEARANCE_MODE,
		HIT_POINTS,
        TERRITORY,
        ARMOUR,
        DAMAGE,
        WEAPON_RANGE,
        RELOAD,
        CONSTRUCTION_TIME,
        JOURNEY_TIME,
        ENERGY_BAR_CONSTRUCTION,
        CHANGE_GAME_SPEED_UP,
        CHANGE_GAME_SPEED_DOWN,
        ENERGY_BAR_CURRENT,
        ENERGY_BAR_OPTIMAL,
        TransportPriorityPanel,
        ConstructionPriorityPanel,
        BuildingsPanel,
        TechResearchOverviewPanel,
        MapPanel,
        ColonyStatsPanel_GlobalProductivity,
        ColonyStatsPanel_ResourceJourneyTimes,
        EntityInfoPanel_BuildingPrioritisation,
        zzz_EntityInfoPanel_FlagRules,
        ItemmInfoOverview,
        ItemInforoduction,
        ItemInfoConsumption,
        ItemInfoStorage,
        ItemInfoRoadPostRules,
        MarketPanel,
        EntityInfoPanel_BuildingTransportConnections,
        EntityInfoPanel_BuildingLifetimeStats,
        EntityInfoPanel_BuildingDeconstruction,
        ColonyStatsPanel_ColonyIncome,
        EntityInfoPanel_HaltProduction,
        EntityInfoPanel_CLearanceMode,
        BoatsPanel,
        PlayerColour_Locked,
        BotPrinter,
        EntityInfoPanel_PauseResearch,
        EntityInfoPanel_CancelResearch,
	}


	/// <summary>
	/// Returns the translation for the current language, or for English when useEnglishOverride is
	/// set, because "English" is then passed as the override language. The other arguments keep
	/// I2's right-to-left handling on and leave parameter substitution off.
	/// </summary>
	public static string GetLocalizedText(string id, bool useEnglishOverride = false)
	{
		string localisedText = LocalizationManager.GetTranslation(id, true, 0, true, false, null, useEnglishOverride ? "English" : null);

		// A null result means the term is absent. Returning "!" plus the key makes the gap visible
		// on screen instead of blank, so a missing Tip_7 shows as "!Tip_7".
		if (localisedText == null)
		{
			return "!" + id;
		}
		return localisedText;
	}


	/// <summary>
	/// Rock ranges share one term and flora ranges share another, and the two families differ only
	/// in the number handed to FormatString, so FLORA_3 fills the Flora pattern with 3. Any value
	/// outside ROCK_1 to ROCK_10 and FLORA_1 to FLORA_10 returns an empty string rather than a "!"
	/// marker.
	/// </summary>
	public static string GetName(ColourRangeID colourRangeId)
	{
		switch( colourRangeId )
		{
			case ColourRangeID.ROCK_1: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 1 );
			case ColourRangeID.ROCK_2: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 2 );
			case ColourRangeID.ROCK_3: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 3 );
			case ColourRangeID.ROCK_4: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 4 );
			case ColourRangeID.ROCK_5: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 5 );
			case ColourRangeID.ROCK_6: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 6 );
			case ColourRangeID.ROCK_7: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 7 );
			case ColourRangeID.ROCK_8: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 8 );
			case ColourRangeID.ROCK_9: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 9 );
			case ColourRangeID.ROCK_10: return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Rocks" ), 10 );
			case ColourRangeID.FLORA_1 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 1 );
			case ColourRangeID.FLORA_2 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 2 );
			case ColourRangeID.FLORA_3 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 3 );
			case ColourRangeID.FLORA_4 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 4 );
			case ColourRangeID.FLORA_5 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 5 );
			case ColourRangeID.FLORA_6 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 6 );
			case ColourRangeID.FLORA_7 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 7 );
			case ColourRangeID.FLORA_8 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 8 );
			case ColourRangeID.FLORA_9 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 9 );
			case ColourRangeID.FLORA_10 : return ReusableData.FormatString( GetLocalizedText( "MapEditorColourRange_Flora" ), 10 );
			default:
				return "";
		}
	}


	/// <summary>
	/// Like most lookups below, the key is a prefix plus the enum's integer value, so a value of 2
	/// reads ValidityResult_2. A missing term comes back as "!ValidityResult_2".
	/// </summary>
	public static string GetName(ValidityResultType mode )
    {
		return GetLocalizedText( ReusableData.FormatString( "ValidityResult_{0}", (int)mode ) );
    }


	public static string GetName(ConstructionPanelUI.Mode mode)
    {
		return GetLocalizedText( ReusableData.FormatString( "ConstructionMode_{0}", (int)mode ) );
	}


	public static string GetName( BuildingTradeTerminalSellingRule.Type type )
	{
		return GetLocalizedText( ReusableData.FormatString( "BuildingTradeTerminalSellingRuleType_{0}", (int)type ) );
	}


	/// <summary>
	/// This and the trade overloads that follow all build keys with the
	/// BuildingTradeTerminalSellingRuleType_ prefix, so value n of any of these enums reads the
	/// same term.
	/// </summary>
	public static string GetName( BuildingTradeTerminalSupplyRule.Type type )
	{
		return GetLocalizedText( ReusableData.FormatString( "BuildingTradeTerminalSellingRuleType_{0}", (int)type ) );
	}


	public static string GetName( BuildingTradeTerminalPurchaseOrder.Type type )
	{
		return GetLocalizedText( ReusableData.FormatString( "BuildingTradeTerminalSellingRuleType_{0}", (int)type ) );
	}


	public static string GetName( BuildingAlliedTradeTerminalContributionRule.Type type )
	{
		return GetLocalizedText( ReusableData.FormatString( "BuildingTradeTerminalSellingRuleType_{0}", (int)type ) );
	}


	public static string GetName( BuildingAlliedTradeTerminalWithdrawalOrder.Type type )
	{
		return GetLocalizedText( ReusableData.FormatString( "BuildingTradeTerminalSellingRuleType_{0}", (int)type ) );
	}


	public static string GetName( BuildingResourceExchangeRequest.Type type )
	{
		return GetLocalizedText( ReusableData.FormatString( "BuildingTradeTerminalSellingRuleType_{0}", (int)type ) );
	}


	/// <summary>
	/// Ages have two term families keyed on the same number: AgeName_ for the full name and
	/// AgeNameShort_ for the short one.
	/// </summary>
	public static string GetName(Age age)
    {
		return GetLocalizedText( ReusableData.FormatString( "AgeName_{0}", (int)age ) );
	}


	public static string GetShortName(Age age)
	{
		return GetLocalizedText( ReusableData.FormatString( "AgeNameShort_{0}", (int)age ) );
	}


	public static string GetName(StartHeightID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "StartHeight_{0}", (int)typeId ) );
	}


	public static string GetName(ScenarioGameVerificationError.Type typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "ScenGameVerErr_{0}", (int)typeId ) );
	}


	public static string GetName(FullScreenMode fullScreenMode)
	{
		return GetLocalizedText( ReusableData.FormatString("FullScreenMode_{0}", (int)fullScreenMode ) );
	}


	/// <summary>
	/// For scenarios the id sits in the middle of the key, so scenario 3 reads Scenario_3_Name, and
	/// its description reads Scenario_3_Description.
	/// </summary>
	public static string GetName(ScenarioID scenarioId)
    {
		return GetLocalizedText( ReusableData.FormatString( "Scenario_{0}_Name", (int)scenarioId ) );
    }


	/// <summary>
	/// The difficulty is cast to byte rather than int, which gives the same number in the key for
	/// values 0 to 255.
	/// </summary>
	public static string GetName( ScenarioDifficulty scenarioDifficulty )
	{
		return GetLocalizedText( ReusableData.FormatString( "Scenario_Difficulty_{0}", (byte)scenarioDifficulty ) );
	}


	public static string GetDescription(ScenarioID scenarioId)
	{
		return GetLocalizedText( ReusableData.FormatString("Scenario_{0}_Description", (int)scenarioId ) );
	}


	/// <summary>
	/// Digit, minus and equals keys return their literal character without touching the
	/// localization data. Every other key tries a KeyCode_ term and otherwise falls back to Unity's
	/// enum name, so unlike GetLocalizedText a missing entry never shows a "!" marker.
	/// </summary>
	public static string GetName(KeyCode keyCode)
	{
		// Special cases
		switch (keyCode)
		{
			case KeyCode.Alpha0: return "0";
			case KeyCode.Alpha1: return "1";
			case KeyCode.Alpha2: return "2";
			case KeyCode.Alpha3: return "3";
			case KeyCode.Alpha4: return "4";
			case KeyCode.Alpha5: return "5";
			case KeyCode.Alpha6: return "6";
			case KeyCode.Alpha7: return "7";
			case KeyCode.Alpha8: return "8";
			case KeyCode.Alpha9: return "9";

			case KeyCode.Minus: return "-";
			case KeyCode.Equals: return "=";
		}

		// First check for a translation
		string translation;
		// The KeyCode is passed uncast, unlike the int casts used elsewhere, so the key comes from
		// whatever FormatString produces for the enum value itself.
		if (LocalizationManager.TryGetTranslation(ReusableData.FormatString("KeyCode_{0}", keyCode ), out translation ) )
		{
			return translation;
		}

		// Otherwise fall back to using the standard name
		return keyCode.ToString();
	}


	/// <summary>
	/// Takes a packed id that CustomEnumExt splits into an entity kind and a per-kind id. Only
	/// buildings and road bridges are named; any other kind returns a bracketed, unlocalized
	/// diagnostic that holds the packed number.
	/// </summary>
	public static string GetName(int entityTypeId)
	{
		EntityInfo.Type entityType = CustomEnumExt.GetEntityType( entityTypeId );
		// This per-kind id is what gets cast to BuildingID or RoadBridgeID below.
		int typedEntityTypeId = CustomEnumExt.GetTypedEntityTypeId( entityTypeId );
		switch( entityType )
		{
            case EntityInfo.Type.BUILDING: return GetName( (BuildingID)typedEntityTypeId );
            case EntityInfo.Type.ROAD_BRIDGE: return GetName( (RoadBridgeID)typedEntityTypeId );
            default:
                return ReusableData.FormatString( "[Unknown name for entityTypeId: {0}]", entityTypeId );
		}
	}


	/// <summary>
	/// Mirrors GetName(int) but reads plural terms. Unsupported kinds return the same diagnostic
	/// text as the singular version.
	/// </summary>
	public static string GetPluralName( int entityTypeId )
	{
		EntityInfo.Type entityType = CustomEnumExt.GetEntityType( entityTypeId );
		int typedEntityTypeId = CustomEnumExt.GetTypedEntityTypeId( entityTypeId );
		switch( entityType )
		{
            case EntityInfo.Type.BUILDING: return GetPluralName( (BuildingID)typedEntityTypeId );
            case EntityInfo.Type.ROAD_BRIDGE: return GetPluralName( (RoadBridgeID)typedEntityTypeId );
            default:
                return ReusableData.FormatString( "[Unknown name for entityTypeId: {0}]", entityTypeId );
		}
	}


	public static string GetName(AnimalID animalTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Animal_{0}_Name", (int)animalTypeId ) );
	}


	public static string GetPluralName(BoatID boatTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Boat_{0}_Plural", (int)boatTypeId ) );
	}


	public static string GetName(BoatID boatTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Boat_{0}_Name", (int)boatTypeId ) );
	}


	public static string GetName(BridgeID bridgeTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Bridge_{0}_Name", (int)bridgeTypeId ) );
	}

	/// <summary>
	/// Road bridges have name, plural and description terms, all keyed on the same RoadBridge_
	/// number.
	/// </summary>
	public static string GetName(RoadBridgeID roadBridgeTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "RoadBridge_{0}_Name", (int)roadBridgeTypeId ) );
	}

	public static string GetPluralName(RoadBridgeID roadBridgeTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "RoadBridge_{0}_Plural", (int)roadBridgeTypeId ) );
	}

	public static string GetName(TunnelID tunnelTypeID)
	{
		return GetLocalizedText( ReusableData.FormatString( "Tunnel_{0}_Name", (int)tunnelTypeID ) );
	}

	public static string GetName(TunnelSegmentID tunnelSegmentTypeID)
	{
		return GetLocalizedText( ReusableData.FormatString( "Tunnel_{0}_Name", (int)tunnelSegmentTypeID ) );
	}

	public static string GetName(Building.Category buildingCategory)
	{
		return GetLocalizedText( ReusableData.FormatString( "BuildingCat_{0}", (int)buildingCategory ) );
	}


	/// <summary>
	/// Buildings have four term families keyed on the same id: _Name, _Plural, _Description and
	/// _Worker.
	/// </summary>
	public static string GetName(BuildingID buildingTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Building_{0}_Name", (int)buildingTypeId ) );
	}


	public static string GetPluralName(BuildingID buildingTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Building_{0}_Plural", (int)buildingTypeId ) );
	}


	public static string GetDescription(BuildingID buildingTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString("Building_{0}_Description", (int)buildingTypeId ) );
	}


	public static string GetBuildingWorkerName(BuildingID buildingTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString("Building_{0}_Worker", (int)buildingTypeId ) );
	}


	/// <summary>
	/// Water contents are named from Fish_ terms.
	/// </summary>
	public static string GetName(WaterContentID waterContentTypeID)
	{
		return GetLocalizedText( ReusableData.FormatString( "Fish_{0}_Name", (int)waterContentTypeID ) );
	}


	public static string GetName(FlagID flagTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Flag_{0}_Name", (int)flagTypeId ) );
	}


	public static string GetName(FloraID floraTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Flora_{0}_Name", (int)floraTypeId ) );
	}


	public static string GetPluralName(FloraID floraTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Flora_{0}_Plural", (int)floraTypeId ) );
	}


	public static string GetDescription(FloraID floraTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString("Flora_{0}_Description", (int)floraTypeId ) );
	}


	public static string GetValidTerrainDescription(FloraID floraTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString("FloraValidTerrain_{0}", (int)floraTypeId ) );
	}


	public static string GetName(IceID itemTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Ice_{0}_Name", (int)itemTypeId ) );
	}


	public static string GetName(ItemID itemTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Item_{0}_Name", (int)itemTypeId ) );
	}


	public static string GetDescription(ItemID itemTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Item_{0}_Desc", (int)itemTypeId ) );
	}


	/// <summary>
	/// FullDesc is a separate term from the _Desc read by GetDescription.
	/// GetFullDescription(EntityInfo.Type, byte) reaches it for resources.
	/// </summary>
	public static string GetFullDescription(ItemID itemTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Item_{0}_FullDesc", (int)itemTypeId ) );
	}


	public static string GetItemSowing(ItemID itemTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Item_{0}_Sowing", (int)itemTypeId ) );
	}


	public static string GetItemCreationPresentTense(ItemID itemTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Item_{0}_Present", (int)itemTypeId ) );
	}


	public static string GetItemCreationPastTense(ItemID itemTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Item_{0}_Past", (int)itemTypeId ) );
	}


	public static string GetName(Item.Category itemCategory)
	{
		return GetLocalizedText( ReusableData.FormatString( "ItemCat_{0}_Name", (int)itemCategory ) );
	}


	public static string GetDescription(Item.Category itemCategory)
	{
		return GetLocalizedText( ReusableData.FormatString( "ItemCat_{0}_Desc", (int)itemCategory ) );
	}


	public static string GetName(LandRouteID landRouteTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "LandRoute_{0}_Name", (int)landRouteTypeId ) );
	}


	public static string GetDescription(LandRouteID landRouteTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "LandRoute_{0}_Desc", (int)landRouteTypeId ) );
	}


	public static string GetName(NaturalResourceID naturalResourceTypeId)
    {
		return GetLocalizedText( ReusableData.FormatString( "NatRes_{0}_Name", (int)naturalResourceTypeId ) );
    }


	public static string GetDescription(NaturalResourceID naturalResourceTypeId)
    {
		return GetLocalizedText( ReusableData.FormatString( "NatRes_{0}_Desc", (int)naturalResourceTypeId ) );
    }


	public static string GetDescription(StructureID structureId)
    {
		return GetLocalizedText( ReusableData.FormatString( "Structure_{0}_Desc", (int)structureId ) );
	}


	public static string GetDescription(RoadBridgeID roadBridgeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "RoadBridge_{0}_Desc", (int)roadBridgeId ) );
	}


	public static string GetName(ProjectileID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Projectile_{0}_Name", (int)typeId ) );
	}


	public static string GetName(StructureID structureTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Structure_{0}_Name", (int)structureTypeId ) );
	}


	public static string GetPluralName(StructureID structureTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Structure_{0}_Plural", (int)structureTypeId ) );
	}


	public static string GetName(TrackID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Track_{0}_Name", (int)typeId ) );
	}


	public static string GetName(TrainID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Train_{0}_Name", (int)typeId ) );
	}


	public static string GetName(TrainEngineID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "TrainEngine_{0}_Name", (int)typeId ) );
	}


	public static string GetName(TrainHopperID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "TrainHopper_{0}_Name", (int)typeId ) );
	}


	public static string GetDescription(TunnelID tunnelId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Tunnel_{0}_Desc", (int)tunnelId ) );
	}


	public static string GetName(UnitID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Unit_{0}_Name", (int)typeId ) );
	}


	public static string GetName(UtilityID typeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Utility_{0}_Name", (int)typeId ) );
	}


	public static string GetName(TechID techTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Tech_{0}_Name", (int)techTypeId ) );
	}


	public static string GetDescription(TechID techTypeId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Tech_{0}_Desc", (int)techTypeId ) );
	}


	public static string GetName(TechCategory techCategory)
    {
		return GetLocalizedText( ReusableData.FormatString( "TechCategory_{0}_Name", (int)techCategory ) );
    }


	public static string GetName(TraderReputation traderReputation)
	{
		return GetLocalizedText( ReusableData.FormatString( "TraderRep_{0}_Name", (int)traderReputation ) );
	}


	public static string GetName(InputSculptState.SculptMode sculptMode )
	{
		return GetLocalizedText( ReusableData.FormatString( "SculptMode_{0}_Name", (int)sculptMode ) );
	}


	public static string GetName(PortExpeditionId expeditionId)
	{
		return GetLocalizedText( ReusableData.FormatString( "ExpeditionType_{0}_Name", (int)expeditionId ) );
	}


	public static string GetName(ScenarioGame.Type scenarioGameType)
	{
		return GetLocalizedText( ReusableData.FormatString( "ScenarioGameType_{0}_Name", (byte)scenarioGameType ) );
	}


	/// <summary>
	/// A pair of platform newlines, built lazily on the first GetTutorialDialogue call and reused
	/// afterwards.
	/// </summary>
	static string newLinex2 = null;

	/// <summary>
	/// The key uses the enum member's name rather than its number, so renaming a TutorialDialogueID
	/// member changes its key while reordering members does not.
	/// </summary>
	public static string GetTutorialDialogue(TutorialDialogueID tutorialDialogueID)
	{
		if ( newLinex2 == null )
		{
			newLinex2 = Environment.NewLine + Environment.NewLine;
		}
		// The pattern treats a CRLF pair, a lone CR or a lone LF as one break, so "A\r\nB" becomes
		// A, two newlines, B rather than being doubled twice. Each single break in the translation
		// thus becomes a blank-line paragraph gap. The "!" text for a missing key has no breaks
		// and passes through unchanged.
		return System.Text.RegularExpressions.Regex.Replace( GetLocalizedText( ReusableData.FormatString( "TutorialDialogues_{0}", tutorialDialogueID.ToString() ) ), @"\r\n?|\n", newLinex2 );
	}


	public static string GetName( Flora.Category category )
	{
		return GetLocalizedText( ReusableData.FormatString( "FloraCat_{0}", (int)category ) );
	}


	/// <summary>
	/// HelpType uses three key families: HelpTitle_ for this name and for GetTooltip, HelpPanel_
	/// for GetDescription, and Help_ for the title and description pair returned by GetHelp.
	/// </summary>
	public static string GetName(HelpType helpType)
    {
		return GetLocalizedText( ReusableData.FormatString( "HelpTitle_{0}_Name", (int)helpType ) );
    }


	public static string GetDescription(HelpType helpType)
	{
		return GetLocalizedText( ReusableData.FormatString( "HelpPanel_{0}", (int)helpType ) );
	}


	public static string GetName(HotKeyID hotKeyId)
	{
		return GetLocalizedText( ReusableData.FormatString( "Hotkey_{0}", (int)hotKeyId ) );
	}


	public static string GetName(MiscInfoPanelUI.Mode mode)
    {
		return GetLocalizedText( ReusableData.FormatString( "MiscInfoPanelMode_{0}_Name", (int)mode ) );
    }


	public static string GetDescription(MiscInfoPanelUI.Mode mode)
    {
		return GetLocalizedText( ReusableData.FormatString( "MiscInfoPanelMode_{0}_Desc", (int)mode ) );
	}


	public static string GetName(ItemDemandBase.SourceType sourceType)
	{
		return GetLocalizedText( ReusableData.FormatString( "ItemDemandSourceType_{0}_Name", (int)sourceType ) );
	}


	/// <summary>
	/// The extra text is appended straight after Name with no separator, so type 4 with extra "_2"
	/// reads Advice_4_Name_2. The empty default gives Advice_4_Name.
	/// </summary>
	public static string GetTitle(AdviceType adviceTypeId, string extra = "")
    {
		return GetLocalizedText( ReusableData.FormatString( "Advice_{0}_Name{1}", (int)adviceTypeId, extra ) );
    }


	public static string GetDescription(AdviceType adviceTypeId)
    {
		return GetLocalizedText( ReusableData.FormatString( "Advice_{0}_Desc", (int)adviceTypeId ) );
	}


	public static string GetTitle(Notification2.Type notificationType)
	{
		return GetLocalizedText( ReusableData.FormatString( "Notification_{0}_Name", (int)notificationType ) );
	}


	public static string GetDescription(Notification2.Type notificationType)
	{
		return GetLocalizedText( ReusableData.FormatString( "Notification_{0}_Desc", (int)notificationType ) );
	}


	public static string GetName(ScenarioVictoryID scenarioVictoryTypeId)
    {
		return GetLocalizedText( ReusableData.FormatString( "ScenVict_{0}_Name", (int)scenarioVictoryTypeId ) );
    }


	/// <summary>
	/// useEnglishOverride is forwarded so callers can fetch the English text whatever language is
	/// selected; GetCreateDescription allows the same.
	/// </summary>
	public static string GetDescription(ScenarioVictoryID scenarioVictoryTypeId, bool useEnglishOverride = false)
    {
		return GetLocalizedText( ReusableData.FormatString( "ScenVict_{0}_Desc", (int)scenarioVictoryTypeId ), useEnglishOverride );
	}


	public static string GetCreateDescription(ScenarioVictoryID scenarioVictoryTypeId, bool useEnglishOverride = false)
	{
		return GetLocalizedText( ReusableData.FormatString( "ScenVict_{0}_CreateDesc", (int)scenarioVictoryTypeId ), useEnglishOverride );
	}


	public static string GetDescription(ScenarioVictoryMeasurementId scenarioMeasurementId)
	{
		return GetLocalizedText( ReusableData.FormatString( "ScenVictMeas_{0}_Desc", (int)scenarioMeasurementId ) );
	}


	public static string GetName(Game.MiscellaneousCategory miscCategory)
	{
		return GetLocalizedText( ReusableData.FormatString( "MiscCat_{0}_Name", (int)miscCategory ) );
	}


	public static string GetDescription(Game.MiscellaneousCategory miscCategory)
	{
		return GetLocalizedText( ReusableData.FormatString( "MiscCat_{0}_Desc", (int)miscCategory ) );
	}


	/// <summary>
	/// Input modes read MapEditorMode_ terms for both their name and their description.
	/// </summary>
	public static string GetName(InputManager.InputMode inputMode)
	{
		return GetLocalizedText( ReusableData.FormatString( "MapEditorMode_{0}_Name", (int)inputMode ) );
	}


	public static string GetDescription(InputManager.InputMode inputMode)
	{
		return GetLocalizedText( ReusableData.FormatString( "MapEditorMode_{0}_Desc", (int)inputMode ) );
	}


	public static string GetName(TerrainId terrainId)
	{
		return GetLocalizedText( ReusableData.FormatString( "TerrainType_{0}", (int)terrainId ) );
	}


	public static string GetName(TerrainCategory terrainCategory)
	{
		return GetLocalizedText( ReusableData.FormatString( "TerrainCategory_{0}", (int)terrainCategory ) );
	}



	/// <summary>
	/// Steam workshop sort modes put the Steamworks EUGCQuery integer value into the key.
	/// </summary>
	public static string GetName(Steamworks.EUGCQuery sortType)
	{
		return GetLocalizedText( ReusableData.FormatString( "WorkshopQuerySort_{0}", (int)sortType ) );
	}


	public static string GetName(TrackLandMode mode)
	{
		return GetLocalizedText( ReusableData.FormatString( "TrackLandMode_{0}", (int)mode ) );
	}


	public static string GetName(TrackDirectionMode mode)
	{
		return GetLocalizedText( ReusableData.FormatString( "TrackDirectionMode_{0}", (int)mode ) );
	}


	public static string GetName(TrackElevationMode mode)
	{
		return GetLocalizedText( ReusableData.FormatString( "TrackElevationMode_{0}", (int)mode ) );
	}


	public static string GetName(TrackStepMode mode)
	{
		return GetLocalizedText( ReusableData.FormatString( "TrackStepMode_{0}", (int)mode ) );
	}


	public static string GetName(TrackSpecialMode mode)
	{
		return GetLocalizedText( ReusableData.FormatString( "TrackSpecialMode_{0}", (int)mode ) );
	}


	/// <summary>
	/// Floor tile layer names are not localized. Both overloads return the enum name of the layer
	/// type as written in code.
	/// </summary>
	public static string GetName(FloorTileLayer layer)
	{
		return layer.type.ToString();
	}


	public static string GetName(FloorTileLayer.Type layerType)
    {
		return layerType.ToString();
	}


	/// <summary>
	/// Both outputs are always assigned, each with its own "!" marker if the term is missing.
	/// </summary>
	public static void GetHelp(HelpType helpType, out string title, out string description)
	{
		title = GetLocalizedText( ReusableData.FormatString( "Help_{0}_Name", (int)helpType ) );
		description = GetLocalizedText( ReusableData.FormatString( "Help_{0}_Desc", (int)helpType ) );
	}


	public static string GetTooltip(HelpType helpType)
	{
		return GetLocalizedText( ReusableData.FormatString( "HelpTitle_{0}_Desc", (int)helpType ) );
	}


	/// <summary>
	/// Picks one TipType uniformly. Unity's integer Random.Range excludes its upper bound, so with
	/// five tip values the index runs from 0 to 4. TipType needs at least one value for any index
	/// to exist.
	/// </summary>
	public static string GetRandomTip()
	{
		List<TipType> tipTypes = EnumUtil.GetValueList<TipType>();
		return GetTip( tipTypes[ UnityEngine.Random.Range( 0, tipTypes.Count ) ] );
	}


	/// <summary>
	/// The key is Tip_ plus the tip's number, so tip 3 reads Tip_3.
	/// </summary>
	public static string GetTip(TipType tipType)
	{
		return GetLocalizedText( ReusableData.FormatString( "Tip_{0}", (int)tipType ) );
	}


	public static string GetName(GlobalStorageCategoryIconUI.Category category)
	{
		return GetLocalizedText( ReusableData.FormatString( "UICategory_{0}_Name", (int)category ) );
	}


	/// <summary>
	/// When a structure is attached, the reason text doubles as a format pattern that is filled
	/// with the structure's plural name in lower case. A pattern like "Needs {0}" with the plural
	/// "Trees" yields "Needs trees". With StructureID.None the text is returned without any
	/// formatting.
	/// </summary>
	public static string GetIdleReason(BuildingIdleWorkerReason idleWorkerReason)
	{
		string identified = GetLocalizedText( ReusableData.FormatString( "IdleWorkerReason_{0}_Name", (int)idleWorkerReason.reasonType ) );
		if ( idleWorkerReason.structureId == StructureID.None )
		{
			return identified;
		}
		else
		{
			return ReusableData.FormatString( identified, GetPluralName( idleWorkerReason.structureId ).ToLower() );
		}
	}

    /// <summary>
    /// Uses the BdPlVaResults_ key family, which is separate from the ValidityResult_ terms read by
    /// GetName(ValidityResultType).
    /// </summary>
    public static string GetBuildingPlacementValidityResultType(ValidityResultType type)
    {
        return GetLocalizedText(ReusableData.FormatString("BdPlVaResults_{0}_Name", (int)type));
    }

    public static string GetEntityPanelSubHeader(EntityInfo2PanelUI.Section section)
    {
        return GetLocalizedText( ReusableData.FormatString("EntPanelHead_{0}", (int)section ) );
    }

    /// <summary>
    /// Only the feedback's type field selects the message.
    /// </summary>
    public static string GetInteractionFeedbackMessage(InteractionFeedback feedback)
    {
        return GetLocalizedText( ReusableData.FormatString("IntFeedDesc_{0}", (int)feedback.type) );
    }


	/// <summary>
	/// This overload and the Entity overload both reduce to the kind-plus-byte dispatcher below, so
	/// a new entity kind only needs a case there.
	/// </summary>
	public static string GetName(EntityInfo entityInfo)
	{
		return GetName( entityInfo.type, entityInfo.byteTypeId );
	}


	public static string GetName(Entity entity)
	{
		return GetName( entity.type, entity.byteTypeId );
	}


	/// <summary>
	/// Casts the byte id to the enum that matches the entity kind and defers to that enum's
	/// GetName, so BUILDING with 12 reads Building_12_Name. Kinds without a case return an
	/// unlocalized diagnostic naming the kind and the id.
	/// </summary>
	public static string GetName(EntityInfo.Type entityType, byte byteTypeId)
	{
		switch (entityType)
		{
			case EntityInfo.Type.ANIMAL: return GetName((AnimalID)byteTypeId);
			case EntityInfo.Type.BOAT: return GetName((BoatID)byteTypeId);
			case EntityInfo.Type.BRIDGE: return GetName((BridgeID)byteTypeId);
			case EntityInfo.Type.BUILDING: return GetName((BuildingID)byteTypeId);
			case EntityInfo.Type.WATER_CONTENT: return GetName((WaterContentID)byteTypeId);
			case EntityInfo.Type.FLAG: return GetName((FlagID)byteTypeId);
			case EntityInfo.Type.FLORA: return GetName((FloraID)byteTypeId);
            // Resources are named through ItemID, so here the byte id is an item id.
            case EntityInfo.Type.RESOURCE: return GetName( (ItemID)byteTypeId );
			case EntityInfo.Type.LAND_ROUTE: return GetName((LandRouteID)byteTypeId);
			case EntityInfo.Type.NATURAL_RESOURCE: return GetName((NaturalResourceID)byteTypeId);
			case EntityInfo.Type.PROJECTILE: return GetName((ProjectileID)byteTypeId);
			case EntityInfo.Type.ROAD_BRIDGE: return GetName((RoadBridgeID)byteTypeId);
			case EntityInfo.Type.STRUCTURE: return GetName((StructureID)byteTypeId);
			case EntityInfo.Type.TRACK: return GetName((TrackID)byteTypeId);
			case EntityInfo.Type.TRAIN: return GetName((TrainID)byteTypeId);
			case EntityInfo.Type.TRAIN_ENGINE: return GetName((TrainEngineID)byteTypeId);
			case EntityInfo.Type.TRAIN_HOPPER: return GetName((TrainHopperID)byteTypeId);
			case EntityInfo.Type.TUNNEL: return GetName((TunnelID)byteTypeId);
			case EntityInfo.Type.TUNNEL_SEGMENT: return GetName((TunnelSegmentID)byteTypeId);
			case EntityInfo.Type.UNIT: return GetName((UnitID)byteTypeId);
			case EntityInfo.Type.UTILITY: return GetName((UtilityID)byteTypeId);
			default: return "Unknown name for :" + entityType.ToString() + ", byteTypeId:" + byteTypeId.ToString();
		}
	}


	/// <summary>
	/// Only buildings and structures have plural terms; every other kind falls back to its singular
	/// name, including that method's diagnostic text.
	/// </summary>
	public static string GetPluralName(EntityInfo.Type entityType, byte byteTypeId)
	{
		switch (entityType)
		{
			case EntityInfo.Type.BUILDING: return GetPluralName((BuildingID)byteTypeId);
			case EntityInfo.Type.STRUCTURE: return GetPluralName((StructureID)byteTypeId);
			default: return GetName( entityType, byteTypeId );
		}
	}

	/// <summary>
	/// Covers eight kinds that have description terms. Any other kind, animals and boats among
	/// them, yields a diagnostic string instead.
	/// </summary>
	public static string GetDescription(EntityInfo.Type entityType, byte byteTypeId)
    {
        switch (entityType)
        {
            case EntityInfo.Type.BUILDING: return GetDescription((BuildingID)byteTypeId);
			case EntityInfo.Type.FLORA: return GetDescription( (FloraID)byteTypeId );
            case EntityInfo.Type.RESOURCE: return GetDescription((ItemID)byteTypeId);
            case EntityInfo.Type.LAND_ROUTE: return GetDescription((LandRouteID)byteTypeId);
            case EntityInfo.Type.NATURAL_RESOURCE: return GetDescription((NaturalResourceID)byteTypeId);
            case EntityInfo.Type.ROAD_BRIDGE: return GetDescription((RoadBridgeID)byteTypeId);
            case EntityInfo.Type.STRUCTURE: return GetDescription((StructureID)byteTypeId);
            case EntityInfo.Type.TUNNEL: return GetDescription((TunnelID)byteTypeId);
            default: return "Unknown description for :" + entityType.ToString() + ", byteTypeId:" + byteTypeId.ToString();
        }
    }


	/// <summary>
	/// Resources get their longer FullDesc text. All other kinds return exactly what GetDescription
	/// gives, including its diagnostic for unsupported kinds.
	/// </summary>
	public static string GetFullDescription(EntityInfo.Type entityType, byte byteTypeId)
	{
		if (entityType == EntityInfo.Type.RESOURCE)
			return GetFullDescription((ItemID)byteTypeId);
		else
		{
			return GetDescription( entityType, byteTypeId );
		}
	}


	/// <summary>
	/// Lookups read the source this prepares, so it should run before them. The order matters: base
	/// data is reloaded first, then the enable pass and the build-type check consult
	/// validLanguageCodes, and only after that is the user translations file imported.
	/// </summary>
	public static void InitLocalization()
	{
		ResetToBase();

		// In builds, each language code in the source is enabled only if validLanguageCodes lists
		// it, and the rest are disabled. In the editor this pass is skipped and languages keep
		// their current state.
		if (!Application.isEditor)
		{
			var availableLangs = LocalizationManager.GetAllLanguagesCode();
			foreach (var lang in availableLangs)
			{
				// EnableLanguage takes a language name rather than a code, so each code is first
				// mapped back to its name.
				var editorName = LocalizationManager.GetLanguageFromCode(lang, true);
				LocalizationManager.Sources[0].EnableLanguage(editorName, ChooseLanguageWindow.validLanguageCodes.Contains(lang));
			}
		}

		// Check if a language disabled in the build has been selected.
		if ( ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.GALAXY )
		{
			// For GALAXY builds, a selected language outside the valid list is replaced with "en".
			// Other build types keep whatever is selected.
			if ( ChooseLanguageWindow.validLanguageCodes.Contains( LocalizationManager.CurrentLanguageCode ) == false )
			{
				LocalizationManager.CurrentLanguageCode = "en";
			}
		}

		// The user translations.csv in the persistent data folder is optional. A missing file
		// makes ReadAllText throw, the empty catch ignores it, and the data from ResetToBase stays
		// in use.
		try
		{
			UseLocalizationCSV(System.IO.File.ReadAllText(Application.persistentDataPath + "/translations.csv"));
		}
		catch (Exception)
		{
		}

		// Keeps every loaded language resident, so switching languages later does not unload their
		// terms.
		LocalizationManager.Sources[0]._AllowUnloadingLanguages = LanguageSourceData.eAllowUnloadLanguages.Never;
	}


	/// <summary>
	/// Reloads the shipped terms. The base file is read without an existence check, so if it is
	/// absent ReadAllText throws to the caller.
	/// </summary>
	public static void ResetToBase()
	{
		// Read the base CSV file and import it.
		string baseCSVText = System.IO.File.ReadAllText(Application.streamingAssetsPath + "/Localisation/base_translation.csv");
		LocalizationManager.Sources[0].Import_CSV(string.Empty, baseCSVText, eSpreadsheetUpdateMode.Replace);

		// Merge in the entries from the CSV extra translation file
		var extraFilePath = Application.streamingAssetsPath + "/Localisation/extra_translation.csv";
		if(System.IO.File.Exists(extraFilePath))
		{
			// Merge mode layers the extra file's entries over the base import rather than
			// replacing it. The file is optional, so it is checked with File.Exists first.
			LocalizationManager.Sources[0].Import_CSV(string.Empty, System.IO.File.ReadAllText(extraFilePath), eSpreadsheetUpdateMode.Merge);
		}
	}


	/// <summary>
	/// Imports the given CSV text in Replace mode with an explicit comma separator and logs the
	/// status string that Import_CSV returns. It then refreshes the localized UI and registers each
	/// language code the source now holds.
	/// </summary>
	private static void UseLocalizationCSV(string CSVfile)
	{
		Debug.Log("Loading custom localization file...");
		string error = LocalizationManager.Sources[0].Import_CSV(string.Empty, CSVfile, eSpreadsheetUpdateMode.Replace, ',');
		Debug.Log("...." + " result:" + error);
		// Forces every localized component to re-read its text now that the terms have changed.
		LocalizationManager.LocalizeAll(true);

		foreach (var localizedText in LocalizationManager.GetAllLanguages())
		{
			Debug.Log("---lang:" + localizedText);
		}

		foreach (var localizedTextLangCode in LocalizationManager.GetAllLanguagesCode())
		{
			Debug.Log("---langCode:" + localizedTextLangCode);
            // Each language in the source becomes a valid choice. InitLocalization calls this
            // after its enable pass, so these additions count for later checks of
            // validLanguageCodes, not for that pass.
            ChooseLanguageWindow.validLanguageCodes.Add(localizedTextLangCode);
		}
	}
}
