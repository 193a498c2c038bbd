/*
 * Holds terrain settings: a sea level, slope limits for paths, buildings, tracks, roaming and
 * fields, a gravity factor, snow timing factors, a boat height, a list of terrain types and a list
 * of biomes. Init fills both lists with a built-in set and replaces whatever they held. Serialise
 * writes every numeric field in one fixed order and then the two lists. Deserialise reads them
 * back in that same order, but skips any field whose version gate is above
 * Game.instance.currentBundleVersion, so that field keeps its current value. JSON output leaves
 * out the fields marked JsonIgnore.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class TerrainInfo : ISerialisable
{
	/// <summary>
	/// Builds the built-in tables. Both lists are assigned fresh, so calling this after Deserialise
	/// discards the decoded terrains and biomes.
	/// </summary>
	public void Init()
	{
		// Sixteen terrain ids mapped to categories: four Fertile, four Sand, three Rock, one Snow,
		// two Mud and two Prairie.
		terrains = new List<TerrainDataInfo>
		{
			new TerrainDataInfo { terrainId = TerrainId.Grass, terrainCategory = TerrainCategory.Fertile },
			new TerrainDataInfo { terrainId = TerrainId.Meadow, terrainCategory = TerrainCategory.Fertile },
			new TerrainDataInfo { terrainId = TerrainId.Forest, terrainCategory = TerrainCategory.Fertile },
			new TerrainDataInfo { terrainId = TerrainId.Grass2, terrainCategory = TerrainCategory.Fertile },
			new TerrainDataInfo { terrainId = TerrainId.Sand, terrainCategory = TerrainCategory.Sand },
			new TerrainDataInfo { terrainId = TerrainId.Desert, terrainCategory = TerrainCategory.Sand },
			new TerrainDataInfo { terrainId = TerrainId.Desert2, terrainCategory = TerrainCategory.Sand },
			new TerrainDataInfo { terrainId = TerrainId.Desert3, terrainCategory = TerrainCategory.Sand },
			new TerrainDataInfo { terrainId = TerrainId.Rock, terrainCategory = TerrainCategory.Rock },
			new TerrainDataInfo { terrainId = TerrainId.Rock2, terrainCategory = TerrainCategory.Rock },
			new TerrainDataInfo { terrainId = TerrainId.Rock3, terrainCategory = TerrainCategory.Rock },
			new TerrainDataInfo { terrainId = TerrainId.Snow, terrainCategory = TerrainCategory.Snow },
			new TerrainDataInfo { terrainId = TerrainId.Mud1, terrainCategory = TerrainCategory.Mud },
			new TerrainDataInfo { terrainId = TerrainId.Mud2, terrainCategory = TerrainCategory.Mud },
			new TerrainDataInfo { terrainId = TerrainId.Prairie1, terrainCategory = TerrainCategory.Prairie },
			new TerrainDataInfo { terrainId = TerrainId.Prairie2, terrainCategory = TerrainCategory.Prairie }
		};
		// Three biomes, each an ordered list of height boundaries in ascending height. In every
		// biome only the first boundary, at height 0, leaves addSeaHeight unset.
		biomes = new List<BiomeDataInfo>
		{
			new BiomeDataInfo
			{
				biomeId = BiomeId.Default,
				terrainHeightBoundaries = new List<TerrainHeightBoundary>
				{
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Sand,
						terrainTileBorderType = TerrainTileBorderType.SharedGround,
						height = 0
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Grass,
						terrainTileBorderType = TerrainTileBorderType.SharedGround,
						height = 4,
						addSeaHeight = true
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Meadow,
						terrainTileBorderType = TerrainTileBorderType.SharedGround,
						height = 16,
						addSeaHeight = true
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Rock,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 23,
						addSeaHeight = true
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Snow,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 70,
						addSeaHeight = true
					}
				}
			},
			new BiomeDataInfo
			{
				biomeId = BiomeId.Snow,
				terrainHeightBoundaries = new List<TerrainHeightBoundary>
				{
					new TerrainHeightBoundary
					{
						// The Snow biome starts on Grass at 0, then lists Snow twice, at 9 and at
						// 50, with Rock between them at 23.
						terrainId = TerrainId.Grass,
						terrainTileBorderType = TerrainTileBorderType.SharedGround,
						height = 0
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Snow,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 9,
						addSeaHeight = true
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Rock,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 23,
						addSeaHeight = true
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Snow,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 50,
						addSeaHeight = true
					}
				}
			},
			new BiomeDataInfo
			{
				biomeId = BiomeId.Desert,
				terrainHeightBoundaries = new List<TerrainHeightBoundary>
				{
					new TerrainHeightBoundary
					{
						// The Desert biome runs Sand, Desert2, Meadow, Desert3, and every boundary
						// after the first is marked SharedMountain.
						terrainId = TerrainId.Sand,
						terrainTileBorderType = TerrainTileBorderType.SharedGround,
						height = 0
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Desert2,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 4,
						addSeaHeight = true
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Meadow,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 13,
						addSeaHeight = true
					},
					new TerrainHeightBoundary
					{
						terrainId = TerrainId.Desert3,
						terrainTileBorderType = TerrainTileBorderType.SharedMountain,
						height = 23,
						addSeaHeight = true
					}
				}
			}
		};
	}

	/// <summary>
	/// Each Encode returns the offset just past what it wrote, so the calls chain. The order here
	/// is the byte format and must match Deserialise field for field. The method returns the offset
	/// after the biomes list.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(seaLevel, buffer, offset);
		offset = DataEncoder.Encode(tempFishingDepth, buffer, offset);
		offset = DataEncoder.Encode(unitHeightLeewayNeeded, buffer, offset);
		offset = DataEncoder.Encode(maxAdjustFromCoreHeight, buffer, offset);
		offset = DataEncoder.Encode(maxNeighbourCornerAdjust, buffer, offset);
		offset = DataEncoder.Encode(maxPathSlope, buffer, offset);
		offset = DataEncoder.Encode(maxBuildingSlope, buffer, offset);
		offset = DataEncoder.Encode(maxTrackSlope, buffer, offset);
		offset = DataEncoder.Encode(maxRoamSlope, buffer, offset);
		offset = DataEncoder.Encode(maxSheepFieldSlope, buffer, offset);
		offset = DataEncoder.Encode(maxCowFieldSlope, buffer, offset);
		offset = DataEncoder.Encode(maxOrchardFieldSlope, buffer, offset);
		offset = DataEncoder.Encode(maxWheatFieldSlope, buffer, offset);
		offset = DataEncoder.Encode(gravityFactor, buffer, offset);
		offset = DataEncoder.Encode(snowTreeGrowthTimeFactor, buffer, offset);
		offset = DataEncoder.Encode(snowPlantTimeFactor, buffer, offset);
		offset = DataEncoder.Encode(defaultBoatHeight, buffer, offset);
		offset = DataEncoder.Encode(zzz_fishMaxStock, buffer, offset);
		offset = DataEncoder.Encode(zzz_fishRegenRate, buffer, offset);
		offset = DataEncoder.Encode(zzz_resourcePerSingleLayer, buffer, offset);
		// The lists go last, terrains before biomes, matching the two highest version gates in
		// Deserialise.
		offset = DataEncoder.EncodeList(terrains, buffer, offset);
		return DataEncoder.EncodeList(biomes, buffer, offset);
	}

	/// <summary>
	/// Reads fields in the order Serialise writes them, and each gate checks the version of the
	/// bundle being loaded. For example, with version 300 the method reads
	/// maxNeighbourCornerAdjust, maxTrackSlope and gravityFactor. It skips the roam and field
	/// slopes, both snow factors, the boat height and both lists, so the fish and resource values
	/// follow gravityFactor directly in the stream.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out seaLevel, buffer, offset);
		offset = DataEncoder.Decode(out tempFishingDepth, buffer, offset);
		offset = DataEncoder.Decode(out unitHeightLeewayNeeded, buffer, offset);
		offset = DataEncoder.Decode(out maxAdjustFromCoreHeight, buffer, offset);
		// The gates are not in ascending order through the stream: 588 and 589 come before 288.
		// Each check therefore stands alone, and passing one implies nothing about the next.
		if (Game.instance.currentBundleVersion >= 241)
		{
			offset = DataEncoder.Decode(out maxNeighbourCornerAdjust, buffer, offset);
		}
		offset = DataEncoder.Decode(out maxPathSlope, buffer, offset);
		offset = DataEncoder.Decode(out maxBuildingSlope, buffer, offset);
		if (Game.instance.currentBundleVersion >= 283)
		{
			offset = DataEncoder.Decode(out maxTrackSlope, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 588)
		{
			offset = DataEncoder.Decode(out maxRoamSlope, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 589)
		{
			offset = DataEncoder.Decode(out maxSheepFieldSlope, buffer, offset);
			offset = DataEncoder.Decode(out maxCowFieldSlope, buffer, offset);
			offset = DataEncoder.Decode(out maxOrchardFieldSlope, buffer, offset);
			offset = DataEncoder.Decode(out maxWheatFieldSlope, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 288)
		{
			offset = DataEncoder.Decode(out gravityFactor, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 493)
		{
			offset = DataEncoder.Decode(out snowTreeGrowthTimeFactor, buffer, offset);
			offset = DataEncoder.Decode(out snowPlantTimeFactor, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 1460)
		{
			offset = DataEncoder.Decode(out defaultBoatHeight, buffer, offset);
		}
		// These three are read at every version, right after whichever gated fields were present.
		offset = DataEncoder.Decode(out zzz_fishMaxStock, buffer, offset);
		offset = DataEncoder.Decode(out zzz_fishRegenRate, buffer, offset);
		offset = DataEncoder.Decode(out zzz_resourcePerSingleLayer, buffer, offset);
		if (Game.instance.currentBundleVersion >= 1120)
		{
			// Before version 1120 the terrains list is left as it was: the empty default, or
			// Init's list if Init ran first.
			offset = DataEncoder.DecodeList(out terrains, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 1121)
		{
			// At exactly version 1120 the terrains list is read but the biomes list is not.
			offset = DataEncoder.DecodeList(out biomes, buffer, offset);
		}
		// Returns the offset just past the last value actually read, which depends on the version.
		return offset;
	}

	/// <summary>
	/// First value in the stream, written and read at every version.
	/// </summary>
	public int seaLevel = 90;

	/// <summary>
	/// Left out of JSON, but still written and read in the byte stream at every version.
	/// </summary>
	[JsonIgnore]
	public int tempFishingDepth = 30;

	public int unitHeightLeewayNeeded = 10;

	public int maxAdjustFromCoreHeight = 20;

	/// <summary>
	/// The default of 5 remains for data older than version 241.
	/// </summary>
	public int maxNeighbourCornerAdjust = 5;

	public int maxPathSlope = 12;

	public int maxBuildingSlope = 30;

	public int maxTrackSlope = 16;

	public int maxRoamSlope = 20;

	public int maxSheepFieldSlope = 12;

	public int maxCowFieldSlope = 12;

	public int maxOrchardFieldSlope = 12;

	public int maxWheatFieldSlope = 12;

	public float gravityFactor = 0.16f;

	public float snowTreeGrowthTimeFactor = 2f;

	/// <summary>
	/// Read only from version 1460, the highest gate, so older data keeps 19.
	/// </summary>
	public int defaultBoatHeight = 19;

	/// <summary>
	/// Private and left out of JSON, so in the code shown it travels only through the byte stream,
	/// gated at 493 together with snowTreeGrowthTimeFactor.
	/// </summary>
	[JsonIgnore]
	private float snowPlantTimeFactor = 2f;

	[JsonIgnore]
	private float zzz_fishMaxStock = 1f;

	[JsonIgnore]
	private float zzz_fishRegenRate = 0.1f;

	/// <summary>
	/// Not part of Serialise or Deserialise, so only its default or JSON can give it a value.
	/// </summary>
	public int defaultFogOfWarDistance = 16;

	[JsonIgnore]
	private int zzz_resourcePerSingleLayer = 10;

	/// <summary>
	/// Filled by Init, or by Deserialise from version 1120.
	/// </summary>
	public List<TerrainDataInfo> terrains = new List<TerrainDataInfo>();

	public List<BiomeDataInfo> biomes = new List<BiomeDataInfo>();
}
