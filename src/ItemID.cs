/*
 * Numbers each item kind and gives it a Description that holds its display name. Values count up
 * in declaration order from APPLES at 0, with one explicit restart at 32 and a block of markers
 * without Descriptions at 252 to 255. Every value fits in a byte. Arithmetic on values does not
 * track related items, because items of the same family are not always adjacent.
 */
using System.ComponentModel;

public enum ItemID
{
	[Description("Apples")]
	APPLES,
	[Description("Cider")]
	CIDER,
	[Description("Logs")]
	LOGS,
	[Description("Planks")]
	PLANKS,
	[Description("Honey")]
	HONEY,
	[Description("Stone")]
	STONE,
	/// <summary>
	/// The member is SAPLING, but its display name is the more specific "Oak Sapling".
	/// </summary>
	[Description("Oak Sapling")]
	SAPLING,
	[Description("Fish")]
	FISH,
	[Description("Glass")]
	GLASS,
	[Description("Wheat")]
	WHEAT,
	[Description("Flour")]
	FLOUR,
	[Description("Bread")]
	BREAD,
	[Description("Water")]
	WATER,
	[Description("Charcoal")]
	CHARCOAL,
	[Description("Coal")]
	COAL,
	[Description("Wool")]
	WOOL,
	[Description("Meat")]
	MEAT,
	[Description("Coconuts")]
	COCONUTS,
	[Description("Paper")]
	PAPER,
	[Description("Books")]
	BOOKS,
	[Description("Iron Ore")]
	IRON_ORE,
	[Description("Woolen Garments")]
	WOOLEN_GARMENTS,
	[Description("Cotton Garments")]
	COTTON_GARMENTS,
	[Description("Cotton")]
	COTTON,
	[Description("Iron")]
	IRON,
	[Description("Leather")]
	LEATHER,
	[Description("Quartz")]
	QUARTZ,
	[Description("Arrows")]
	ARROWS,
	[Description("Armour")]
	ARMOUR,
	[Description("Cannonballs")]
	CANNONBALLS,
	[Description("Steel")]
	STEEL,
	[Description("Empty Fish Basket")]
	EMPTY_FISH_BASKET = 32,	// Vestigial.
	[Description("Clay")]
	CLAY,
	[Description("Bricks")]
	BRICKS,
	[Description("Salt")]
	SALT,
	[Description("Hide")]
	HIDE,
	[Description("Leather Garments")]
	LEATHER_GARMENTS,
	[Description("Gold")]
	GOLD,
	[Description("Gold Coins")]
	GOLD_COINS,
	[Description("Beer")]
	BEER,
	[Description("Wine")]
	WINE,
	[Description("Tools")]
	TOOLS,
	/// <summary>
	/// ENERGY_L1 is 43, but ENERGY_L2 is 45 and ENERGY_L3 is 46, because TERRITORY_CRYSTAL takes 44
	/// between them.
	/// </summary>
	[Description("Energy L1")]
	ENERGY_L1,
	[Description("Territory Crystal")]
	TERRITORY_CRYSTAL,
	[Description("Energy L2")]
	ENERGY_L2,
	[Description("Energy L3")]
	ENERGY_L3,
	[Description("Vegetables")]
	VEGETABLES,
	[Description("Milk")]
	MILK,
	[Description("Cocoa Beans")]
	COCOA_BEANS,
	[Description("Chocolate")]
	CHOCOLATE,
	[Description("Lobster")]
	LOBSTER,
	[Description("Divine Energy")]
	DIVINE_ENERGY,
	/// <summary>
	/// The markers run from 252 to 255, ending with _ALL_ITEMS at 255; none of them has a
	/// Description.
	/// </summary>
	_UNSPECIFIED_TECH_RESEARCH = 252,
	_UNSPECIFIED_NATURAL_RESOURCE,
	_NONE,
	_ALL_ITEMS
}
