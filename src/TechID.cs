/*
 * Numbers each research tech and gives it a Description that holds its display name. Members are
 * grouped into blocks that start at explicit values, often multiples of five, and the members
 * after each start count up from it. Gaps are left between the blocks, and some tech families are
 * split across blocks because values follow declaration order. FISHING_BOAT and _NONE sit at 254
 * and 255 without Descriptions. Every value fits in a byte.
 */
using System.ComponentModel;

public enum TechID
{
    // Forestry
    [Description("Coppicing 1")]
    COPPICING_1,
    [Description("Coppicing 2")]
    COPPICING_2,
    [Description("Coppicing 3")]
    COPPICING_3,
    /// <summary>
    /// The explicit 3 equals the value it would get anyway after COPPICING_3 (2), and it pins the
    /// value to 3 regardless of the members before it.
    /// </summary>
    [Description("Snow Trees 1")]
    SNOW_TREES_1 = 3,
	// Construction
    [Description("Construction Speed 1")]
    CONSTRUCTION_SPEED_1 = 5,
    [Description("Construction Speed 2")]
    CONSTRUCTION_SPEED_2,
    [Description("Construction Speed 3")]
    CONSTRUCTION_SPEED_3,
    /// <summary>
    /// The value skips 8, because CONSTRUCTION_SPEED_3 is 7, OPTICS is 9 and STONE_LAND_ROUTES
    /// follows as 10.
    /// </summary>
    [Description("Optics")]
    OPTICS = 9,
    [Description("Stone Land Routes")]
    STONE_LAND_ROUTES,
	// Husbandry
    [Description("Husbandry 1")]
    HUSBANDRY_1 = 15,
    [Description("Husbandry 2")]
    HUSBANDRY_2,
    [Description("Husbandry 3")]
    HUSBANDRY_3,
	// Military
	[Description("Arrows Damage 1")]
	ARROWS_1 = 20,
	[Description("Arrows Damage 2")]
	ARROWS_2,
	[Description("Arrows Damage 3")]
	ARROWS_3,
	/// <summary>
	/// The cannonball damage ranks run from 25 to 27, after the arrow ranks at 20 to 22.
	/// </summary>
	[Description("Cannonball Damage 1")]
	CANNONBALL_DAMAGE_1 = 25,
	[Description("Cannonball Damage 2")]
	CANNONBALL_DAMAGE_2,
	[Description("Cannonball Damage 3")]
	CANNONBALL_DAMAGE_3,
	/// <summary>
	/// Armour 1 to 5 take 30 to 34, and REPAIR_1 to REPAIR_3 continue implicitly as 35 to 37.
	/// </summary>
	[Description("Armour 1")]
	ARMOUR_1 = 30,
	[Description("Armour 2")]
	ARMOUR_2,
	[Description("Armour 3")]
	ARMOUR_3,
	[Description("Armour 4")]
	ARMOUR_4,
	[Description("Armour 5")]
	ARMOUR_5,
	[Description("Repair 1")]
	REPAIR_1,
	[Description("Repair 2")]
	REPAIR_2,
	[Description("Repair 3")]
	REPAIR_3,
	// Mining.
	[Description("Mining 1")]
    MINING_1 = 40,
    [Description("Mining 2")]
    MINING_2,
    [Description("Mining 3")]
    MINING_3,
    [Description("Mining Speed 1")]
    MINING_SPEED_1,
    [Description("Mining Speed 2")]
    MINING_SPEED_2,
    [Description("Mining Speed 3")]
    MINING_SPEED_3,
	// Construction
    [Description("Medieval Construction")]
    CONSTRUCTION_MEDIEVAL = 50,
    [Description("Industrial Construction")]
    CONSTRUCTION_INDUSTRIAL,
    [Description("Stonemasonry 1")]
    STONEMASONRY_1,
    [Description("Stonemasonry 2")]
    STONEMASONRY_2,
    [Description("Scaffolding 1")]
    SCAFFOLDING_1,
    [Description("Scaffolding 2")]
    SCAFFOLDING_2,
    [Description("Brickwork")]
    BRICKWORK_1,
    [Description("Glass Making 1")]
    GLASS_MAKING_1,
	/// <summary>
	/// Because it is declared after GLASS_MAKING_1, it is 58, which is not next to SCAFFOLDING_1
	/// (54) or SCAFFOLDING_2 (55).
	/// </summary>
	[Description("Scaffolding 3")]
	SCAFFOLDING_3,
	[Description("Construction 3")]
	CONSTRUCTION_3,
	// Transport.
    [Description("Boat Building 1")]
    BOAT_BUILDING_1 = 65,
    [Description("Boat Building 2")]
    BOAT_BUILDING_2,
    [Description("Boat Speed Boost")]
    BOAT_SPEED_BOOST,
    [Description("Astronomy")]
    ASTRONOMY = 70,
    [Description("Engineering 1")]
    ENGINEERING_1,
    [Description("Engineering 2")]
    ENGINEERING_2,
	// Land Routes.
	[Description("Stone")]	// Invisible in UI.
	LAND_ROUTES_STONE = 75,
	[Description("Brick")]	// Invisible in UI.
	LAND_ROUTES_BRICK,
	/// <summary>
	/// General boost follows the two land route techs as 77.
	/// </summary>
	[Description("Land Routes General Boost")]
	LAND_ROUTES_GENERAL_BOOST,
	// Residence.
	[Description("Residence Energy Generation 1")]
	RESIDENCE_ENERGY_GEN_1 = 80,
	[Description("Residence Energy Generation 2")]
	RESIDENCE_ENERGY_GEN_2,
	// Trade.
	[Description("Ports 1")]
	TRADE_PORTS_1 = 85,
	[Description("Ports 2")]
	TRADE_PORTS_2,
	[Description("Ports 3")]
	TRADE_PORTS_3,
	/// <summary>
	/// The trade techs use three blocks: ports 85 to 87, visit interval 90 to 91 and commission 95
	/// to 96.
	/// </summary>
	[Description("Trade Visit Interval 1")]
	TRADE_VISIT_INTERVAL_1 = 90,
	[Description("Trade Visit Interval 2")]
	TRADE_VISIT_INTERVAL_2,
	[Description("Trade Commission 1")]
	TRADE_COMMISSION_1 = 95,
	[Description("Trade Commission 2")]
	TRADE_COMMISSION_2,
	// Industry.
	[Description("Zzz_Printing 1")]
	PRINTING_1 = 100,
	[Description("Zzz_Printing 2")]
	PRINTING_2,
	/// <summary>
	/// These follow PRINTING_2 (101), so PRINTING_1a is 102 and PRINTING_2a is 103.
	/// </summary>
	[Description("Printing 1a")]
	PRINTING_1a,
	[Description("Printing 2a")]
	PRINTING_2a,
	[Description("Bread Making 1")]
	BREAD_MAKING_1 = 105,
	[Description("Bread Making 2")]
	BREAD_MAKING_2,
	/// <summary>
	/// The explicit 107 equals the implicit value after BREAD_MAKING_2 (106).
	/// </summary>
	[Description("Beer Making 1")]
	BEER_MAKING_1 = 107,
	[Description("Beer Making 2")]
	BEER_MAKING_2,
	[Description("Agriculture 1")]
	AGRICULTURE_1 = 110,
	[Description("Agriculture 2")]
	AGRICULTURE_2,
	[Description("Steam Engine 1")]
	STEAM_ENGINE_1 = 115,
	[Description("Steam Engine 2")]
	STEAM_ENGINE_2,
	/// <summary>
	/// The members at 120 and 121 are shown as "Zzz_Energy Consumption", while RESEARCH_SPEED_3
	/// (122) is shown as "Research Speed 3".
	/// </summary>
	[Description("Zzz_Energy Consumption 1")]
	RESEARCH_SPEED_1 = 120,
	[Description("Zzz_Energy Consumption 2")]
	RESEARCH_SPEED_2,
	[Description("Research Speed 3")]
	RESEARCH_SPEED_3,
	/// <summary>
	/// The road bridge techs take 130 to 132, in the same material order as RoadBridgeID.
	/// </summary>
	[Description("Wooden Road Bridges")]
	ROAD_BRIDGES_WOODEN = 130,
	[Description("Iron Road Bridges")]
	ROAD_BRIDGES_IRON,
	[Description("Steel Road Bridges")]
	ROAD_BRIDGES_STEEL,
	// Specials.
    FISHING_BOAT = 254,
    _NONE = 255
}
