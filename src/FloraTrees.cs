/*
 * Registers trees, tree stumps, small decorations and snowman-category entries in Floras.floras at
 * runtime initialisation. Each Tree-category entry has a positive growthTime, an initGrowth of 0.3
 * or 0.25, a plant scale range and a yield of one LOGS item. Each also has a set of allowed
 * terrain categories built with TerrainCategoryComparer.instance. Stumps and decorations use
 * growthTime -1 and the ENVIRONMENT occupier type, and have no terrain set and no yield. None of
 * these entries sets baseOffsets, so each keeps an empty footprint list.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloraTrees
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// Growth starts from initGrowth 0.3 over a growthTime of 240, and the plant scale range of
		// 1.2–1.5 lies inside the overall range of 1–1.8.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Tree,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.FIR_TREE,
			growthTime = 240f,
			minScale = 1f,
			maxScale = 1.8f,
			minPlantScale = 1.2f,
			maxPlantScale = 1.5f,
			initGrowth = 0.3f,
			maxSubPositionOffset = 0.2f,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseItemYield = new ItemStack
			{
				itemTypeId = ItemID.LOGS,
				quantity = 1
			},
			validTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance)
			{
				TerrainCategory.Fertile,
				TerrainCategory.Prairie,
				TerrainCategory.Snow
			},
			heightOccupation = 28,
			isMapEditorPlaceable = true
		});
		// Stump entries use Category None, keep the default true for can360Rotate and
		// canHaveSubLoc, and leave isMapEditorPlaceable false.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.None,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.FIR_TREE_STUMP,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1.1f,
			maxSubPositionOffset = 0.3f,
			occupierType = FloorTileLayer.OccupierType.ENVIRONMENT
		});
		// The decoration entries are the only ones here with isPerpendicular true, and they have
		// the largest sub-position offset, 0.5; this one uses the Rock palette even though it is
		// registered alongside the trees.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Decoration,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.SMALL_ROCK,
			growthTime = -1f,
			minScale = 0.6f,
			maxScale = 2f,
			maxSubPositionOffset = 0.5f,
			occupierType = FloorTileLayer.OccupierType.ENVIRONMENT,
			isPerpendicular = true,
			isMapEditorPlaceable = true
		});
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Tree,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.CYPRESS_TREE,
			growthTime = 240f,
			minScale = 0.7f,
			maxScale = 1.7f,
			minPlantScale = 0.9f,
			maxPlantScale = 1.3f,
			initGrowth = 0.3f,
			maxSubPositionOffset = 0.25f,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseItemYield = new ItemStack
			{
				itemTypeId = ItemID.LOGS,
				quantity = 1
			},
			validTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance)
			{
				TerrainCategory.Fertile,
				TerrainCategory.Prairie,
				TerrainCategory.Snow
			},
			heightOccupation = 34,
			isMapEditorPlaceable = true
		});
		// This is the slowest entry here: growthTime 1800 against 240 for the fir, Sand as the
		// only allowed terrain, and plantTimeFactor 3 against the default of 1.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Tree,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.CACTUS_TREE,
			growthTime = 1800f,
			minScale = 1.5f,
			maxScale = 2f,
			minPlantScale = 1.5f,
			maxPlantScale = 2f,
			initGrowth = 0.3f,
			maxSubPositionOffset = 0.25f,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseItemYield = new ItemStack
			{
				itemTypeId = ItemID.LOGS,
				quantity = 1
			},
			validTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance)
			{
				TerrainCategory.Sand
			},
			plantTimeFactor = 3f,
			heightOccupation = 8,
			isMapEditorPlaceable = true
		});
		// Shares Sand with the cactus tree, and Fertile and Prairie with the fir and cypress.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Tree,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.PALM_TREE,
			growthTime = 900f,
			minScale = 1f,
			maxScale = 2f,
			minPlantScale = 1f,
			maxPlantScale = 1.3f,
			initGrowth = 0.25f,
			maxSubPositionOffset = 0.35f,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseItemYield = new ItemStack
			{
				itemTypeId = ItemID.LOGS,
				quantity = 1
			},
			validTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance)
			{
				TerrainCategory.Fertile,
				TerrainCategory.Prairie,
				TerrainCategory.Sand
			},
			plantTimeFactor = 1.5f,
			heightOccupation = 20,
			isMapEditorPlaceable = true
		});
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Decoration,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.CACTUS_BUSH,
			growthTime = -1f,
			minScale = 0.5f,
			maxScale = 1f,
			maxSubPositionOffset = 0.5f,
			occupierType = FloorTileLayer.OccupierType.ENVIRONMENT,
			isPerpendicular = true,
			isMapEditorPlaceable = true
		});
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.None,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.CYPRESS_TREE_STUMP,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1.1f,
			maxSubPositionOffset = 0.3f,
			occupierType = FloorTileLayer.OccupierType.ENVIRONMENT
		});
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.None,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.CACTUS_TREE_STUMP,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1.1f,
			maxSubPositionOffset = 0.3f,
			occupierType = FloorTileLayer.OccupierType.ENVIRONMENT
		});
		// Has the same values as the other stumps, field for field, apart from its id.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.None,
			colourPaletteCategory = Flora.ColourPaletteCategory.Flora,
			typeId = FloraID.GUM_TREE_STUMP,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1.1f,
			maxSubPositionOffset = 0.3f,
			occupierType = FloorTileLayer.OccupierType.ENVIRONMENT
		});
		// Snowman entries omit colourPaletteCategory, so it keeps the enum's zero value. Here
		// initGrowth is 1 while growthTime is -1, and Snow is the only allowed terrain.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Snowman,
			typeId = FloraID.SNOWMAN,
			growthTime = -1f,
			minScale = 0.7f,
			maxScale = 1.3f,
			minPlantScale = 0.7f,
			maxPlantScale = 1.3f,
			initGrowth = 1f,
			maxSubPositionOffset = 0.2f,
			occupierType = FloorTileLayer.OccupierType.HARD,
			validTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance)
			{
				TerrainCategory.Snow
			},
			plantTimeFactor = 1.5f,
			heightOccupation = 5
		});
		// Matches SNOWMAN except for the larger scale ranges (1.7–2.3) and heightOccupation 12.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Snowman,
			typeId = FloraID.Large_Snowbot,
			growthTime = -1f,
			minScale = 1.7f,
			maxScale = 2.3f,
			minPlantScale = 1.7f,
			maxPlantScale = 2.3f,
			initGrowth = 1f,
			maxSubPositionOffset = 0.2f,
			occupierType = FloorTileLayer.OccupierType.HARD,
			validTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance)
			{
				TerrainCategory.Snow
			},
			plantTimeFactor = 1.5f,
			heightOccupation = 12
		});
	}
}
