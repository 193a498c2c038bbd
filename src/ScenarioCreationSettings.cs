/*
 * Parameters for generating a new scenario map: random seed, terrain size and start height,
 * amounts of water, natural resources, fish and trees, flat or random terrain, and the biome. The
 * class holds plain data with preset defaults and has no logic.
 */
using System;

public class ScenarioCreationSettings
{
    public enum TerrainType
    {
        Flat,
        Random
    }

    public int seed;

    public int terrainSize = 160;

    public int terrainStartHeight = -1;

    public MapGenerationSettings.WaterAmountType waterAmountType = MapGenerationSettings.WaterAmountType.Lots;

    public MapGenerationSettings.NaturalResourceAmountType naturalResourceAmountType = MapGenerationSettings.NaturalResourceAmountType.Medium;

    public MapGenerationSettings.FishAmountType fishType = MapGenerationSettings.FishAmountType.Medium;

    public MapGenerationSettings.TreeAmountType treeAmountType = MapGenerationSettings.TreeAmountType.Medium;

    public ScenarioCreationSettings.TerrainType terrainType;

    public BiomeId biomeId;
}
