/// <summary>
/// Declares the integer identifiers the game uses for achievements, advice prompts, ages, ambient
/// sounds, animals, biomes, boats, bridges, buildings, cliffs, colour ranges and floor variants.
/// Every value is set explicitly, and many enums leave gaps between groups, so a member's number
/// cannot be inferred from its position. Several enums reserve a high value such as 255 or 254 for
/// no selection.
/// </summary>
public enum AchievementID
{
    FIRST_ENERGY_L1 = 0,
    FIRST_ENERGY_L2 = 1,
    FIRST_ENERGY_L3 = 2,
    FIRST_SEA_ROUTE = 10,
    FIRST_TRAIN_ROUTE = 11,
    CARRYBOT_WAVE = 20,
    /// <summary>
    /// These run from 40 to 46 in order while their mission numbers skip, so MISSION_8_GOLD is 44,
    /// not 48.
    /// </summary>
    MISSION_2_GOLD = 40,
    MISSION_3_GOLD = 41,
    MISSION_5_GOLD = 42,
    MISSION_7_GOLD = 43,
    MISSION_8_GOLD = 44,
    MISSION_10_GOLD = 45,
    MISSION_11_GOLD = 46,
    COMPLETE_ECONOMIC_CAMPAIGN = 50,
    COMPLETE_MILITARY_CAMPAIGN = 51,
    PLAY_A_WORKSHOP_MAP = 55,
    /// <summary>
    /// Each challenge takes three consecutive values, one per tier: CHALLENGE_M5_RESEARCH_1 to _3
    /// are 65, 66 and 67, so tier n sits at the first value plus n − 1.
    /// </summary>
    CHALLENGE_M5_RESEARCH_1 = 65,
    CHALLENGE_M5_RESEARCH_2 = 66,
    CHALLENGE_M5_RESEARCH_3 = 67,
    CHALLENGE_M7_BEER_1 = 70,
    CHALLENGE_M7_BEER_2 = 71,
    CHALLENGE_M7_BEER_3 = 72,
    CHALLENGE_M8_SELL_1 = 75,
    CHALLENGE_M8_SELL_2 = 76,
    CHALLENGE_M8_SELL_3 = 77,
    CHALLENGE_M3_BOAT_B_1 = 80,
    CHALLENGE_M3_BOAT_B_2 = 81,
    CHALLENGE_M3_BOAT_B_3 = 82,
}

public enum AdviceType
{
    NO_RESIDENCES = 0,
    TREE_COUNT = 1,
    NO_LUMBERJACK = 2,
    BUILDING_UNCONNECTED = 3,
    ROAD_CARRIER_WAITING = 4,
    PRODUCTION_RESOURCES_SLOW = 5,
    FORESTRY_NO_TILES = 6,
    WORKSHOP_IDLE = 7,
    NO_WATCHTOWER = 8,
    NO_WORKSHOP = 9,
    FIND_COAL = 10,
    FIND_IRON_ORE = 11,
    RESEARCH_CONSTRUCTION_1 = 12,
    UPGRADE_RESIDENCE = 13,
    GENERATE_ENERGY_L2 = 14,
    MINE_COAL = 15,
    MINE_IRON_ORE = 16,
    BUILD_BLAST_FURNACE = 17,
    NO_WELL = 18,
    BUILD_HARBOUR = 19,
    BUILD_BOAT = 20,
    COLLECT_COLONY_PROVISIONS = 21,
    ASSIGN_COLONY_BOAT = 22,
    FIRST_TRADE_ROUTE = 23,
    RESEARCH_MINING_1 = 24,
    UPGRADE_WORKSHOP = 25,
    CHECK_PRIORTY_LUMBERJACK = 26,
    GENERATE_IRON = 27,
    CHECK_MAP = 28,
    CHECK_BLOCKED_ROADS = 29,
    CREATE_FUEL = 30,
    CHECK_MARKET_PANEL = 31,
    BUILD_SPACE_PORT = 32,
}

/// <summary>
/// Levels are zero-based: LEVEL_1 is 0 and LEVEL_5 is 4, so the level number is the value plus one;
/// _NONE stays at 255, outside that range.
/// </summary>
public enum Age
{
    LEVEL_1 = 0,
    LEVEL_2 = 1,
    LEVEL_3 = 2,
    LEVEL_4 = 3,
    LEVEL_5 = 4,
    _NONE = 255,
}

public enum AmbientSoundType
{
    SHORELINE = 0,
    DEEP_SEA = 1,
    FOREST = 2,
    MOUNTAIN_TOP = 3,
    PLAINS = 4,
    SHEEP = 5,
    _NONE = 255,
}

public enum AnimalID
{
    SHEEP = 0,
    GOAT = 1,
    COW = 2,
    DEER = 3,
    _NONE = 255,
}

public enum BiomeId
{
    Default = 0,
    Snow = 1,
    Desert = 2,
    _None = 255,
}

public enum BoatID
{
    Zzz_Fishing_Boat = 0,
    Clipper = 1,
    Lugger = 2,
    Tanker = 3,
    Fishing_Boat = 4,
    /// <summary>
    /// None uses 254 here, not the 255 used by most of the other enums.
    /// </summary>
    None = 254,
}

public enum BridgeID
{
    WOOD = 0,
    STONE = 1,
    IRON = 2,
    /// <summary>
    /// The first three members take 0–2 and the rest run from 10 to 21, leaving 3–9 unnamed.
    /// </summary>
    STANDARD = 10,
    SLOPE = 11,
    SLOPE_UP_IN = 12,
    SLOPE_UP_OUT = 13,
    CURVE_LEFT = 14,
    CURVE_RIGHT = 15,
    SBEND_LEFT = 16,
    SBEND_RIGHT = 17,
    SLOPE_UP_CURVE_LEFT = 18,
    SLOPE_UP_CURVE_RIGHT = 19,
    SLOPE_UP_IN_AND_OUT = 20,
    SLOPE_UP_IN_AND_OUT_SMALL = 21,
    _NONE = 255,
}

public enum BuildingID
{
    Colony_Ship = 0,
    Orchard = 1,
    Cider_Press = 2,
    Lumberjack_Hut = 3,
    Sawmill = 4,
    Storehouse = 5,
    Small_Train_Station = 6,
    Forestry = 11,
    Wheat_Farm = 13,
    Surface_Mine = 14,
    Bakery = 15,
    Flour_Mill = 16,
    Cow_Farm = 18,
    Well = 19,
    Charcoal_Burner = 20,
    Sheep_Farm = 21,
    Harbour = 22,
    Paper_Mill = 23,
    Blacksmith = 25,
    Printing_Press = 26,
    Blast_Furnace = 27,
    Glassworks = 30,
    Boat_Yard = 32,
    Watchtower = 33,
    Fletcher = 34,
    Weaponsmith = 35,
    Ship_Yard = 36,
    Fishing_Hut = 38,
    Workshop = 39,
    Space_Port = 40,
    Residence = 41,
    Steel_Mill = 45,
    Brickyard = 47,
    Monument = 48,
    Monument_Large = 49,
    Tannery = 50,
    Shaft_Mine = 51,
    Road_Layer = 57,
    Brewery = 58,
    Monument_Small = 60,
    Storehouse_Small = 61,
    Monument_Medium = 62,
    Harbour_Large = 63,
    Storehouse_Huge = 64,
    Storehouse_Large = 65,
    Vegetable_Farm = 66,
    Cocoa_Farm = 67,
    Chocolate_Factory = 68,
    Large_Train_Station = 69,
    Harbour_Beach_Landing = 70,
    Floating_Watchtower = 71,
    Mint = 72,
    Church = 73,
    Space_Port_Large = 74,
    Fishing_Station = 75,
    RoadBridge_ConstructionDepot = 76,
    Allied_Space_Port = 77,
    Resource_Exchange = 78,
    Missionary_Outpost = 79,
    Rice_Paddy = 80,
    Rice_Wine_Maker = 81,
    Desert_Well = 82,
    Chocolate_Monument = 83,
    Shared_Storage_Yard = 84,
    LargeSnowbotBuilder = 85,
    /// <summary>
    /// These three members sit above the highest regular value, 85; casting any other unassigned
    /// int, such as 7, yields an unnamed BuildingID.
    /// </summary>
    Any = 253,
    Future_Colony_Ship_Port = 254,
    None = 255,
}

public enum CliffID
{
    SANDSTONE = 0,
    GRANITE = 1,
    DESERT_ROCK = 2,
}

public enum ColourRangeID
{
    DESERT_1 = 0,
    DESERT_2 = 1,
    SNOW = 2,
    zzz_ROCK_1 = 3,
    zzz_ROCK_2 = 4,
    zzz_ROCK_3 = 5,
    GRASS = 6,
    /// <summary>
    /// FLORA_1 to FLORA_10 fill 10–19 and ROCK_1 to ROCK_10 fill 20–29, so ROCK_4 is 20 + 3 = 23.
    /// </summary>
    FLORA_1 = 10,
    FLORA_2 = 11,
    FLORA_3 = 12,
    FLORA_4 = 13,
    FLORA_5 = 14,
    FLORA_6 = 15,
    FLORA_7 = 16,
    FLORA_8 = 17,
    FLORA_9 = 18,
    FLORA_10 = 19,
    ROCK_1 = 20,
    ROCK_2 = 21,
    ROCK_3 = 22,
    ROCK_4 = 23,
    ROCK_5 = 24,
    ROCK_6 = 25,
    ROCK_7 = 26,
    ROCK_8 = 27,
    ROCK_9 = 28,
    ROCK_10 = 29,
}

public enum DynamicFloorId
{
    /// <summary>
    /// Numbering starts at 1, so default(DynamicFloorId), which is 0, matches no named member.
    /// </summary>
    Default = 1,
    Lighter1 = 2,
    _None = 255,
}
