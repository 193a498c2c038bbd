/*
 * Supplies the built-in item definitions, pairing each ItemID with an Item.Category in a
 * ResourceInfo. Each call builds a new list, so a caller that changes its copy does not affect
 * later calls. WOOL and the two garment types are flagged unavailable, and every other entry keeps
 * the ResourceInfo default of available.
 */
using System.Collections.Generic;

/// <summary>
/// Holds no state; its only member is static.
/// </summary>
public class Items
{
  /// <summary>
  /// Returns 42 entries, one per listed ItemID, each setting typeId and category; an entry's
  /// byteTypeId reads back that ItemID cast to a byte. Only WOOL, WOOLEN_GARMENTS and
  /// LEATHER_GARMENTS set isAvailable to false.
  /// </summary>
  public static List<ResourceInfo> Get()
  {
    // SAPLING uses category _NONE and EMPTY_FISH_BASKET uses NON_GAME. ARROWS and CANNONBALLS are
    // MILITARY and are also the two keys GlobalInfo maps to projectiles. ENERGY_L1 to ENERGY_L3
    // share the ENERGY category. ResourceInfo.Serialise writes each category as a single byte.
    return new List<ResourceInfo>()
    {
      new ResourceInfo() { typeId = ItemID.PLANKS, category = Item.Category.CONSTRUCTION },
      new ResourceInfo() { typeId = ItemID.LOGS, category = Item.Category.CONSTRUCTION },
      new ResourceInfo() { typeId = ItemID.STONE, category = Item.Category.CONSTRUCTION },
      new ResourceInfo() { typeId = ItemID.SAPLING, category = Item.Category._NONE },
      new ResourceInfo() { typeId = ItemID.FISH, category = Item.Category.FOOD_SIMPLE },
      new ResourceInfo() { typeId = ItemID.EMPTY_FISH_BASKET, category = Item.Category.NON_GAME },
      new ResourceInfo() { typeId = ItemID.GLASS, category = Item.Category.CONSTRUCTION },
      new ResourceInfo() { typeId = ItemID.WHEAT, category = Item.Category.AGRICULTURE },
      new ResourceInfo() { typeId = ItemID.FLOUR, category = Item.Category.AGRICULTURE },
      new ResourceInfo() { typeId = ItemID.BREAD, category = Item.Category.FOOD_LUXURY },
      new ResourceInfo() { typeId = ItemID.WATER, category = Item.Category.WATER },
      new ResourceInfo() { typeId = ItemID.CHARCOAL, category = Item.Category.FUEL },
      new ResourceInfo() { typeId = ItemID.WOOL, category = Item.Category.INDUSTRY, isAvailable = false },
      new ResourceInfo() { typeId = ItemID.MEAT, category = Item.Category.FOOD_SIMPLE },
      new ResourceInfo() { typeId = ItemID.PAPER, category = Item.Category.INDUSTRY },
      new ResourceInfo() { typeId = ItemID.BOOKS, category = Item.Category.INDUSTRY },
      new ResourceInfo() { typeId = ItemID.IRON_ORE, category = Item.Category.RESOURCE },
      new ResourceInfo() { typeId = ItemID.COAL, category = Item.Category.FUEL },
      new ResourceInfo() { typeId = ItemID.WOOLEN_GARMENTS, category = Item.Category.CLOTHING, isAvailable = false },
      new ResourceInfo() { typeId = ItemID.IRON, category = Item.Category.INDUSTRY },
      new ResourceInfo() { typeId = ItemID.LEATHER, category = Item.Category.INDUSTRY },
      new ResourceInfo() { typeId = ItemID.QUARTZ, category = Item.Category.RESOURCE },
      new ResourceInfo() { typeId = ItemID.ARROWS, category = Item.Category.MILITARY },
      new ResourceInfo() { typeId = ItemID.CANNONBALLS, category = Item.Category.MILITARY },
      new ResourceInfo() { typeId = ItemID.STEEL, category = Item.Category.INDUSTRY },
      new ResourceInfo() { typeId = ItemID.CLAY, category = Item.Category.RESOURCE },
      new ResourceInfo() { typeId = ItemID.BRICKS, category = Item.Category.CONSTRUCTION },
      new ResourceInfo() { typeId = ItemID.SALT, category = Item.Category.RESOURCE },
      new ResourceInfo() { typeId = ItemID.HIDE, category = Item.Category.INDUSTRY },
      new ResourceInfo() { typeId = ItemID.LEATHER_GARMENTS, category = Item.Category.CLOTHING, isAvailable = false },
      new ResourceInfo() { typeId = ItemID.GOLD, category = Item.Category.RESOURCE },
      new ResourceInfo() { typeId = ItemID.BEER, category = Item.Category.ALCOHOL },
      new ResourceInfo() { typeId = ItemID.APPLES, category = Item.Category.AGRICULTURE },
      new ResourceInfo() { typeId = ItemID.CIDER, category = Item.Category.ALCOHOL },
      new ResourceInfo() { typeId = ItemID.TOOLS, category = Item.Category.INDUSTRY },
      new ResourceInfo() { typeId = ItemID.ENERGY_L1, category = Item.Category.ENERGY },
      new ResourceInfo() { typeId = ItemID.ENERGY_L2, category = Item.Category.ENERGY },
      new ResourceInfo() { typeId = ItemID.ENERGY_L3, category = Item.Category.ENERGY },
      new ResourceInfo() { typeId = ItemID.VEGETABLES, category = Item.Category.FOOD_SIMPLE },
      new ResourceInfo() { typeId = ItemID.MILK, category = Item.Category.AGRICULTURE },
      new ResourceInfo() { typeId = ItemID.COCOA_BEANS, category = Item.Category.AGRICULTURE },
      new ResourceInfo() { typeId = ItemID.CHOCOLATE, category = Item.Category.FOOD_LUXURY }
    };
  }
}
