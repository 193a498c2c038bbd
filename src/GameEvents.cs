/// <summary>
/// Holds the string keys that name game events, one public const per event, for the tutorial,
/// settings, players, market, per-player colony state, buildings, the map editor and views. Because
/// these are const, each value is compiled into every place that uses it, so changing a string
/// changes the key wherever it is used once that code is rebuilt. Every value here is distinct. The
/// early values are mostly lowerCamelCase forms of the names, with ME_ becoming a leading "me". The
/// later values repeat the constant name in upper case.
/// </summary>
public static class GameEvents
{
    /// <summary>
    /// The value is the name in camel case: DEVTOOLS_TOGGLED becomes "devToolsToggled".
    /// </summary>
    public const string DEVTOOLS_TOGGLED = "devToolsToggled";
    public const string TUTORIAL_SEGMENT_COMPLETED = "tutorialSegmentCompleted";
    public const string TUTORIAL_SEGMENT_ADVANCED = "tutorialSegmentAdvanced";
    public const string TUTORIAL_COMPLETED = "tutorialCompleted";
    public const string TUTORIAL_STARTED = "tutorialStarted";
    public const string HOTKEYS_CHANGED = "hotKeysChanged";
    public const string GAME_SPEED_CHANGED = "gameSpeedChanged";
    public const string GAME_PLAYBACK_CHANGED = "gamePlaybackChanged";
    public const string GAME_PAUSED = "gamePaused";
    public const string GAME_RESUMED = "gameResumed";
    public const string QUALITY_LEVEL_CHANGED = "qualityLevelChanged";
    public const string DEPTH_OF_FIELD_CHANGED = "depthOfFieldChanged";
    public const string AMBIENT_OCCLUSION_CHANGED = "ambientOcclusionChanged";
    public const string VIGNETTE_CHANGED = "vignetteChanged";
    public const string SHADOWS_CHANGED = "shadowsChanged";
    public const string EDGE_PANNING_CHANGED = "edgePanningChanged";
    public const string EDGE_PANNING_SENSITIVITY_CHANGED = "edgePanningSensitivityChanged";
    public const string MIDDLE_MOUSE_INVERSION_CHANGED = "middleMouseInversionChanged";
    public const string ZOOM_INVERSION_CHANGED = "zoomInversionChanged";
    public const string ZOOM_SENSITIVITY_FACTOR_CHANGED = "zoomSensitivityFactorChanged";
    public const string MOUSE_PAN_ROTATE_CHANGED = "mousePanRotateChanged";
    public const string ACTIVE_PLAYER_CHANGED = "activePlayerChanged";
    public const string PLAYER_ADDED = "playerAdded";
    public const string PLAYER_RELATIONSHIP_CHANGED = "playerRelationshipChanged";
    public const string MARKET_CONTRACTS_CHANGED = "marketContractsChanged";
    public const string MARKET_SELL_PRICE_CHANGED = "marketSellPriceChanged";
    public const string MARKET_PURCHASE_PRICE_CHANGED = "marketPurchasePriceChanged";
    public const string ME_SPENDABLE_ENERGY_CHANGED = "meSpendableEnergyChanged";
    public const string ME_AGE_CHANGED = "meAgeChanged";
    public const string ME_BLOCKED_ROADS_CHANGED = "meBlockedRoadsChanged";
    public const string ME_COLONY_STATS_GLOBAL_PRODUCTION_ITEM_JOURNEY_TIME_CHANGED = "meColonyStatsGlobalProductionItemJourneyTimeChanged";
    public const string ME_COLONY_STATS_PRODUCTIVITY_CHANGED = "meColonyStatsProductivityChanged";
    public const string ME_TREE_COUNT_CHANGED = "meTreeCountChanged";
    public const string ME_ADVICE_CHANGED = "meAdviceChanged";
    /// <summary>
    /// The name has no ME_ prefix, but the value still starts with "me", so a search by name and a
    /// search by value find different text.
    /// </summary>
    public const string CASHMONEY_CHANGED = "meCashMoneyChanged";
    /// <summary>
    /// Unlike the values around it, this one has no trailing "Changed", so any comparison against
    /// the raw string must use exactly "meCashMoneyIncomeRate".
    /// </summary>
    public const string ME_CASHMONEY_INCOME_RATE_CHANGED = "meCashMoneyIncomeRate";	// Custom Addition.
    /// <summary>
    /// As with CASHMONEY_CHANGED, the value has a "me" prefix that the name lacks.
    /// </summary>
    public const string VICTORY_POINTS_CHANGED = "meVictoryPointsChanged";
    /// <summary>
    /// Among the per-player values around it, this one has no "me" prefix.
    /// </summary>
    public const string RUNESTONE_CONTROL_CHANGED = "runestoneControlChanged";
    public const string ME_TRADER_AMOUNT_CHANGED = "meTraderAmountChanged";
    public const string ME_TRADER_REPUTATION_CHANGED = "meTraderReputationChanged";
    public const string ME_RELIGOUS_POINTS_CHANGED = "meReligousPointsChanged";
    public const string ME_RESIDENCE_SATISFACTION_CHANGED = "meResidenceSatisfactionChanged";
    public const string ME_GAME_COMPLETE_REGISTERED = "meGameCompleteRegistered";
    public const string ME_PRIORITISED_BUILDINGS_CHANGED = "mePrioritisedBuildingsChanged";
    public const string ME_NOTIFICATION_CREATED = "meNotificationCreated";
    public const string ME_NOTIFICATION_DESTROYED = "meNotificationDestroyed";
    public const string ME_RESEARCHED_TECH = "meResearchedTech";
    public const string ME_STARTED_TECH_RESEARCH = "meStartedTechResearch";
    public const string ME_CANCELLED_TECH_RESEARCH = "meCancelledTechResearch";
    public const string ME_ITEM_HAS_PRODUCED_CHANGED = "meItemHasProducedChanged";
    public const string ME_ITEM_CATEGORY_HAS_PRODUCED_CHANGED = "meItemCategoryHasProducedChanged";
    public const string ME_BOAT_CREATED = "meBoatCreated";
    public const string ME_BOAT_DESTROYED = "meBoatDestroyed";
    public const string ME_BOAT_CONSTRUCTION_COMPLETE = "meBoatConstructionComplete";
    public const string ME_ROAD_CREATED = "meRoadCreated";
    public const string ME_ROAD_DESTROYED = "meRoadDestroyed";
    public const string ME_BUILDING_CREATION_STARTED = "meBuildingCreationStarted";
    public const string ME_BUILDING_CREATED = "meBuildingCreated";
    public const string ME_BUILDING_UPGRADED = "meBuildingUpgraded";
    public const string ME_BUILDING_CONSTRUCTION_COMPLETE = "meBuildingConstructionComplete";
    public const string ME_BUILDING_CONSTRUCTION_STAGE_COMPLETE = "meBuildingConstructionStageComplete";
    public const string ME_BUILDING_DECONSTRUCTION_STARTED = "meBuildingDeconstructionStarted";
    public const string ME_BUILDING_DESTROYED = "meBuildingDestroyed";
    public const string ME_TREE_PLANTED = "meTreePlanted";
    public const string ME_TRADE_TERMINAL_RESOURCE_SUPPLIED = "meTradeTerminalResourceSupplied";
    public const string ME_CRASHED_COLONY_SHIP_RECOVERED = "meCrashedColonyShipRecovered";
    public const string ME_STORAGE_RULES_CHANGED = "meStorageRulesChanged";
    /// <summary>
    /// The name says transport rules, but the value is "meFlagRulesChanged", and only the value is
    /// seen where events are matched by string.
    /// </summary>
    public const string ME_TRANSPORT_RULES_CHANGED = "meFlagRulesChanged";
    /// <summary>
    /// The value drops the zzz_ prefix that the name has.
    /// </summary>
    public const string zzz_ME_OWNED_LAND_UPDATED = "meOwnedLandUpdated";
    public const string ME_STORAGE_CHANGED = "meStorageChanged";
    public const string ME_ITEM_CONSUMPTION_BUILDINGS_CHANGED = "meItemConsumptionBuildingsChanged";
    public const string ME_ITEM_PRIORITISED_BUILDINGS_CHANGED = "meItemPrioritisedBuildingsChanged";

    /// <summary>
    /// From here on, values are the upper-case constant name itself rather than camel case.
    /// </summary>
    public const string ME_ITEM_QUANTITY_HISTORY_CHANGED = "ME_ITEM_QUANTITY_HISTORY_CHANGED";

    public const string POSTCARD_CAPTURED = "POSTCARD_CAPTURED";
    public const string TICK_DISPLAYED_CHANGED = "TICK_DISPLAYED_CHANGED";

    public const string ACHIEVEMENT_ACHIEVED = "ACHIEVEMENT_ACHIEVED";

	// Map Editor
    public const string MAP_EDITOR_SET_SETTING_PLAYER_LOCATION_PLAYER = "MAP_EDITOR_START_SETTING_PLAYER_LOCATION";
	public const string PLAYER_GAMEPLAY_STATE_CHANGED = "PLAYER_GAMEPLAY_STATE_CHANGED";

    // Network Speed
    public const string NETWORK_SPEED_REQUESTS_CHANGED = "NETWORK_SPEED_REQUESTS_CHANGED";
	
	// HQ multi-placement bug prevention.
	public const string MAP_EDITOR_HEADQUARTERS_OVERLAY_TOGGLED = "MAP_EDITOR_HEADQUARTERS_OVERLAY";

	// Custom Views
	public const string CUSTOM_VIEW_SET = "CUSTOM_VIEW_SET";
}
