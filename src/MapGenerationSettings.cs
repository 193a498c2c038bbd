/*
 * Holds the options for generating one map (size, seed, amounts of water, natural resources,
 * trees, fish, coastal rocks and runestones) together with player, victory, override and mod data,
 * and converts them to and from a byte buffer. Serialise writes every field in one fixed order,
 * each DataEncoder call returning the offset the next call starts at. Deserialise reads that same
 * order but skips each field that CoreManager.instance.currentDeserialiseBundleVersion marks as
 * absent, so older buffers load with those fields left at their existing values. GetSize turns
 * sizeType into a dimension through the static sizes table.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;



[Serializable]
public class MapGenerationSettings : ISerialisable
{
   
    /// <summary>
    /// Filled by the static constructor and indexed by SizeType's integer value, so the order of
    /// its entries must match that enum.
    /// </summary>
    public static List<int> sizes;
    /// <summary>
    /// Written and read first in the buffer and printed by ToString, but GetSize does not read it.
    /// </summary>
    public int zzz_size = 200;
    public int seed;

    /// <summary>
    /// Selects the entry of sizes that GetSize returns; with the default Normal it returns 200.
    /// </summary>
    public SizeType sizeType = SizeType.Normal;
    public WaterAmountType waterAmountType = WaterAmountType.Lots;
    public NaturalResourceAmountType naturalResourceAmountType;
    public BiomeId biomeType;
    public bool isDLC1Enabled;

    
    public TreeAmountType treeAmountType = TreeAmountType.Medium;
    public FishAmountType fishAmountType = FishAmountType.Medium;

    /// <summary>
    /// Unity's FormerlySerializedAs lets data saved under the field name coastalRocksType load into
    /// this field.
    /// </summary>
    [FormerlySerializedAs("coastalRocksType")]
    public CoastalRocksAmountType coastalRocksAmountType = CoastalRocksAmountType.Normal;
    public RunestoneAmountType runestoneAmountType;
    
    public int terrainGenVersion;

    public List<PlayerSpec> playerSpecs;

    public List<TerrainGenPlayerData> players;
    public List<ScenarioVictoryConditionInfo> victoryConditions;

    public MarketOverrideInfo marketOverrideInfo;
    public TechOverrideInfo techOverrideInfo;
    public PlayerOverrideInfo playerOverrideInfo;
    public BuildingOverrideInfo buildingOverrideInfo;
    public bool isTerritoryDisabled;
    public float monumentBoostMultiplier;
    public int tickLimit;

    public List<MapGenerationSpecRockHeightBand> rockHeightBands;
    public List<ScenarioVictoryMeasurementInfo> victoryMeasurements;
    
    public List<string> modIds;

    /// <summary>
    /// Get the largest dimension of this map
    /// </summary>
    public int GetSize()
    {
        // The cast gives the enum's index: Tiny is 4, so sizes[4] returns 120. A SizeType value
        // beyond the last entry of sizes makes the list indexer throw.
        return sizes[(int)sizeType];
    }

    public override string ToString()
    {
        // Prints zzz_size rather than GetSize(), and prints "-" when buildingOverrideInfo is null.
        return string.Format("MapGenerationSettings - size:{0}, seed:{1}, water:{2}, buildingOverrideInfo:{3}", zzz_size, seed, waterAmountType, buildingOverrideInfo != null ? buildingOverrideInfo.ToString() : "-");
    }
    
    public int Serialise(byte[] buffer, int offset)
    {
        // Each call writes one value at offset and returns the offset just past it, which the next
        // call uses. The order of these calls is therefore the byte layout that Deserialise
        // expects.
        offset = DataEncoder.Encode(zzz_size, buffer, offset);
        offset = DataEncoder.Encode(seed, buffer, offset);
        offset = DataEncoder.Encode(waterAmountType, buffer, offset);
        offset = DataEncoder.Encode(naturalResourceAmountType, buffer, offset);
        offset = DataEncoder.EncodeList(players, buffer, offset);
        offset = DataEncoder.Encode(sizeType, buffer, offset);
        offset = DataEncoder.Encode(biomeType, buffer, offset);
        // victoryConditions and victoryMeasurements use EncodeExtList, while players,
        // rockHeightBands and playerSpecs use EncodeList. Deserialise must use the matching decode
        // call for each of them.
        offset = DataEncoder.EncodeExtList(victoryConditions, buffer, offset);
        offset = DataEncoder.Encode(terrainGenVersion, buffer, offset);
        offset = DataEncoder.EncodeObj(marketOverrideInfo, buffer, offset);
        offset = DataEncoder.EncodeObj(techOverrideInfo, buffer, offset);
        offset = DataEncoder.EncodeObj(playerOverrideInfo, buffer, offset);
        offset = DataEncoder.Encode(treeAmountType, buffer, offset);
        offset = DataEncoder.EncodeObj(buildingOverrideInfo, buffer, offset);
        offset = DataEncoder.Encode(isTerritoryDisabled, buffer, offset);
        offset = DataEncoder.Encode(fishAmountType, buffer, offset);
        offset = DataEncoder.Encode(monumentBoostMultiplier, buffer, offset);
        offset = DataEncoder.Encode(tickLimit, buffer, offset);
        offset = DataEncoder.EncodeExtList(victoryMeasurements, buffer, offset);
        offset = DataEncoder.EncodeList(rockHeightBands, buffer, offset);
        offset = DataEncoder.Encode(modIds, buffer, offset);
        offset = DataEncoder.EncodeList(playerSpecs, buffer, offset);
        offset = DataEncoder.Encode(isDLC1Enabled, buffer, offset);
        offset = DataEncoder.Encode(coastalRocksAmountType, buffer, offset);
        offset = DataEncoder.Encode(runestoneAmountType, buffer, offset);
        // The returned offset is where the caller's next data may begin.
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        // Fields are read in exactly Serialise's order. These first three are read for every
        // version.
        offset = DataEncoder.Decode(out zzz_size, buffer, offset);
        offset = DataEncoder.Decode(out seed, buffer, offset);
        offset = DataEncoder.Decode(out waterAmountType, buffer, offset);
        // Each version check skips a field that older buffers do not contain, leaving it at
        // whatever value this object already held, such as an initializer default. Serialise
        // always writes every field, so data from this class's own Serialise reads back fully only
        // when the version is at least 1667.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 848)
        {
            offset = DataEncoder.Decode(out naturalResourceAmountType, buffer, offset);
        }
        offset = DataEncoder.DecodeList(out players, buffer, offset);
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 851)
        {
            offset = DataEncoder.Decode(out sizeType, buffer, offset);
        }
        // sizeType and victoryConditions share the 851 check, but biomeType sits between them in
        // the layout. Merging the two 851 blocks would change the read order.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 853)
        {
            offset = DataEncoder.Decode(out biomeType, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 851)
        {
            offset = DataEncoder.DecodeExtList(out victoryConditions, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 877)
        {
            offset = DataEncoder.Decode(out terrainGenVersion, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 902)
        {
            offset = DataEncoder.DecodeObj<MarketOverrideInfo>(out marketOverrideInfo, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 927)
        {
            offset = DataEncoder.DecodeObj<TechOverrideInfo>(out techOverrideInfo, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 928)
        {
            offset = DataEncoder.DecodeObj<PlayerOverrideInfo>(out playerOverrideInfo, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 932)
        {
            offset = DataEncoder.Decode(out treeAmountType, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 969)
        {
            // Both fields are present only from version 969 and are read as a pair.
            offset = DataEncoder.DecodeObj<BuildingOverrideInfo>(out buildingOverrideInfo, buffer, offset);
            offset = DataEncoder.Decode(out isTerritoryDisabled, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 976)
        {
            offset = DataEncoder.Decode(out fishAmountType, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 978)
        {
            offset = DataEncoder.Decode(out monumentBoostMultiplier, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 1113)
        {
            offset = DataEncoder.Decode(out tickLimit, buffer, offset);
            offset = DataEncoder.DecodeExtList(out victoryMeasurements, buffer, offset);
        }
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 1126)
        {
            // Below 1126, rockHeightBands keeps its current list, which for a newly constructed
            // object is the single default band from 23 to 28.
            offset = DataEncoder.DecodeList(out rockHeightBands, buffer, offset);

        }
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 1140)
        {
            offset = DataEncoder.Decode(out modIds, buffer, offset);

        }
		if(CoreManager.instance.currentDeserialiseBundleVersion >= 1349)
        {
            offset = DataEncoder.DecodeList(out playerSpecs, buffer, offset);
        }
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 1415)
        {
            offset = DataEncoder.Decode(out isDLC1Enabled, buffer, offset);
        }
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 1481)
        {
            offset = DataEncoder.Decode(out coastalRocksAmountType, buffer, offset);
        }
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 1667)
        {
            offset = DataEncoder.Decode(out runestoneAmountType, buffer, offset);
        }
         return offset;
    }

    /// <summary>
    /// Every list field starts non-null, while the four override objects stay null. Deserialise may
    /// replace any of these lists.
    /// </summary>
    public MapGenerationSettings()
    {
        playerSpecs = new List<PlayerSpec>();
        players = new List<TerrainGenPlayerData>();
        victoryConditions = new List<ScenarioVictoryConditionInfo>();
        // The one default band runs from 23 to 28.
        rockHeightBands = new List<MapGenerationSpecRockHeightBand>() { new MapGenerationSpecRockHeightBand() { min = 23, max = 28 } };
        victoryMeasurements = new List<ScenarioVictoryMeasurementInfo>();
        modIds = new List<string>();
    }

    static MapGenerationSettings()
    {
        // The index order matches SizeType: Small 160, Normal 200, Large 240, Huge 300, Tiny 120.
        sizes = new List<int>() {160, 200, 240, 300, 120};
    }

    /// <summary>
    /// The values double as indices into sizes, so adding a member needs a matching entry appended
    /// to that list.
    /// </summary>
    public enum SizeType
    {
        Small = 0,
        Normal = 1,
        Large = 2,
        Huge = 3,
        Tiny = 4
    }

    public enum WaterAmountType
    {
        Little = 0,
        Some = 1,
        Lots = 2
    }

    public enum NaturalResourceAmountType
    {
        Few = 0,
        Medium = 1,
        Plenty = 2
    }

    /// <summary>
    /// Members take the implicit values 0, 1 and 2, and Normal is the default for
    /// coastalRocksAmountType.
    /// </summary>
    public enum CoastalRocksAmountType
    {
        None,
        Little,
        Normal
    }

    public enum RunestoneAmountType
    {
        None,
        Some,
        Lots,
    }

    public enum TreeAmountType
    {
        Few = 0,
        Medium = 1,
        Plenty = 2
    }

    /// <summary>
    /// Unlike the other amount enums, this one has four members, starting with None = 0.
    /// </summary>
    public enum FishAmountType
    {
        None = 0,
        Few = 1,
        Medium = 2,
        Plenty = 3
    }

    /// <summary>
    /// Both methods return the offset unchanged, so each PlayerSpec writes and reads no bytes of
    /// its own.
    /// </summary>
    public class PlayerSpec : ISerialisable
    {
        public int Serialise(byte[] buffer, int offset)
        {
            return offset;
        }

        public int Deserialise(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
