/*
 * Holds generation tuning tables: a list of biome ids and dictionaries that map the water, fish,
 * runestone and coastal-rock amount options of MapGenerationSettings, and each NaturalResourceID,
 * to the numbers used for that choice. Serialise and Deserialise handle biomeIds and then the five
 * dictionaries in one fixed order, passing the offset returned by each DataEncoder call to the
 * next. Each nested spec class serialises its own fields the same way, and FishAmountTypeSpec
 * nests MapGenerationIntMinMax values inside its dictionary. Unlike MapGenerationSettings, nothing
 * here checks a bundle version, so every field is always read and both methods must change
 * together.
 */
using System.Collections.Generic;
using System;
using UnityEngine.Serialization;
[Serializable]
public class MapGenerationSpec : ISerialisable
{

    /// <summary>
    /// Only biomeIds has an initializer; the dictionaries below stay null until they are assigned
    /// or decoded.
    /// </summary>
    public List<BiomeId> biomeIds = new List<BiomeId>();

    /// <summary>
    /// Holds one entry per WaterAmountType that the data provides; nothing here checks that every
    /// enum member has an entry.
    /// </summary>
    public Dictionary<MapGenerationSettings.WaterAmountType, WaterAmountHeightTypeSpec> waterAmountTypeHeightDict;
    public Dictionary<MapGenerationSettings.FishAmountType, FishAmountTypeSpec> fishAmountTypeDict;
    public Dictionary<MapGenerationSettings.RunestoneAmountType, RunestoneAmountTypeSpec> runestoneAmountTypeDict;

    /// <summary>
    /// Unlike the other dictionaries, this one is keyed by NaturalResourceID rather than by a
    /// settings enum.
    /// </summary>
    public Dictionary<NaturalResourceID, NaturalResourceSpec> naturalResourceSpecDict;
    public Dictionary<MapGenerationSettings.CoastalRocksAmountType, CoastalRocksAmountTypeSpec> coastalRocksAmountTypeDict;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(biomeIds, buffer, offset);
        // The type argument names the dictionary's value type, and every value type used here is a
        // nested class implementing ISerialisable.
        offset = DataEncoder.Encode<WaterAmountHeightTypeSpec>(waterAmountTypeHeightDict, buffer, offset);
        offset = DataEncoder.Encode<FishAmountTypeSpec>(fishAmountTypeDict, buffer, offset);
        offset = DataEncoder.Encode<RunestoneAmountTypeSpec>(runestoneAmountTypeDict, buffer, offset);
        offset = DataEncoder.Encode<NaturalResourceSpec>(naturalResourceSpecDict, buffer, offset);
        offset = DataEncoder.Encode<CoastalRocksAmountTypeSpec>(coastalRocksAmountTypeDict, buffer, offset);
        return offset;

    }

    public int Deserialise(byte[] buffer, int offset)
    {
        // Reads in exactly the order Serialise writes. Swapping two lines in only one of the
        // methods would shift every later field onto the wrong bytes.
        offset = DataEncoder.Decode(out biomeIds, buffer, offset);
        offset = DataEncoder.Decode<WaterAmountHeightTypeSpec>(out waterAmountTypeHeightDict, buffer, offset);
        offset = DataEncoder.Decode<FishAmountTypeSpec>(out fishAmountTypeDict, buffer, offset);
        offset = DataEncoder.Decode<RunestoneAmountTypeSpec>(out runestoneAmountTypeDict, buffer, offset);
        offset = DataEncoder.Decode<NaturalResourceSpec>(out naturalResourceSpecDict, buffer, offset);
        offset = DataEncoder.Decode<CoastalRocksAmountTypeSpec>(out coastalRocksAmountTypeDict, buffer, offset);

        return offset;
    }

    /// <summary>
    /// Holds height values for one water amount: an int baseHeight followed by a float heightRange,
    /// in that order in both methods.
    /// </summary>
    public class WaterAmountHeightTypeSpec : ISerialisable
    {
        public int baseHeight;
        public float heightRange;

        public int Serialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Encode(baseHeight, buffer, offset);
            offset = DataEncoder.Encode(heightRange, buffer, offset);
            return offset;
        }

        public int Deserialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Decode(out baseHeight, buffer, offset);
            offset = DataEncoder.Decode(out heightRange, buffer, offset);
            return offset;
        }
    }

    public class FishAmountTypeSpec : ISerialisable
    {
        /// <summary>
        /// Each Min/Max pair below is stored as two separate ints, and nothing here checks that a
        /// min is not above its max.
        /// </summary>
        public int shoreLimit;
        public float shoreTileMultiplier;
        public int fishAllocationMinAmount;
        public int fishAllocationMaxAmount;
        public int shoalStartOffsetMinAmount;
        public int shoalStartOffsetMaxAmount;
        public float shoalStartOffsetMultiplier;
        public int shoalSizeMinAmount;
        public int shoalSizeMaxAmount;
        /// <summary>
        /// The values are MapGenerationIntMinMax, which writes its min and then its max, so each
        /// entry carries a two-int range.
        /// </summary>
        public Dictionary<WaterContentID, MapGenerationIntMinMax> deepSeaWaterContentMinMaxDict;

        public int Serialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Encode(shoreLimit, buffer, offset);
            offset = DataEncoder.Encode(shoreTileMultiplier, buffer, offset);
            offset = DataEncoder.Encode(fishAllocationMinAmount, buffer, offset);
            offset = DataEncoder.Encode(fishAllocationMaxAmount, buffer, offset);
            offset = DataEncoder.Encode(shoalStartOffsetMinAmount, buffer, offset);
            offset = DataEncoder.Encode(shoalStartOffsetMaxAmount, buffer, offset);
            offset = DataEncoder.Encode(shoalStartOffsetMultiplier, buffer, offset);
            offset = DataEncoder.Encode(shoalSizeMinAmount, buffer, offset);
            offset = DataEncoder.Encode(shoalSizeMaxAmount, buffer, offset);
            // Written last, after the nine scalar fields, so Deserialise must read it last as
            // well.
            offset = DataEncoder.Encode<MapGenerationIntMinMax>(deepSeaWaterContentMinMaxDict, buffer, offset);
            return offset;
        }

        public int Deserialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Decode(out shoreLimit, buffer, offset);
            offset = DataEncoder.Decode(out shoreTileMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out fishAllocationMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out fishAllocationMaxAmount, buffer, offset);
            offset = DataEncoder.Decode(out shoalStartOffsetMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out shoalStartOffsetMaxAmount, buffer, offset);
            offset = DataEncoder.Decode(out shoalStartOffsetMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out shoalSizeMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out shoalSizeMaxAmount, buffer, offset);
            offset = DataEncoder.Decode<MapGenerationIntMinMax>(out deepSeaWaterContentMinMaxDict, buffer, offset);
            return offset;
        }
    }

    /// <summary>
    /// Holds three min/max ranges stored as six ints, written and read in declaration order.
    /// </summary>
    public class CoastalRocksAmountTypeSpec : ISerialisable
    {
        public int rocksStartMinAmount;
        public int rocksStartMaxAmount;
        public int rocksOnMinAmount;
        public int rocksOnMaxAmount;
        public int rocksOffMinAmount;
        public int rocksOffMaxAmount;

        public int Serialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Encode(rocksStartMinAmount, buffer, offset);
            offset = DataEncoder.Encode(rocksStartMaxAmount, buffer, offset);
            offset = DataEncoder.Encode(rocksOnMinAmount, buffer, offset);
            offset = DataEncoder.Encode(rocksOnMaxAmount, buffer, offset);
            offset = DataEncoder.Encode(rocksOffMinAmount, buffer, offset);
            offset = DataEncoder.Encode(rocksOffMaxAmount, buffer, offset);
            return offset;
        }

        public int Deserialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Decode(out rocksStartMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out rocksStartMaxAmount, buffer, offset);
            offset = DataEncoder.Decode(out rocksOnMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out rocksOnMaxAmount, buffer, offset);
            offset = DataEncoder.Decode(out rocksOffMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out rocksOffMaxAmount, buffer, offset);
            return offset;
        }
    }

    /// <summary>
    /// Holds one range for small runestones and one for large runestones, each a min/max pair; the
    /// small pair comes first in the buffer.
    /// </summary>
    public class RunestoneAmountTypeSpec : ISerialisable
    {
        public int playableTilesForSmallRunestoneMinAmount;
        public int playableTilesForSmallRunestoneMaxAmount;
        public int playableTilesForLargeRunestoneMinAmount;
        public int playableTilesForLargeRunestoneMaxAmount;

        public int Serialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Encode(playableTilesForSmallRunestoneMinAmount, buffer, offset);
            offset = DataEncoder.Encode(playableTilesForSmallRunestoneMaxAmount, buffer, offset);
            offset = DataEncoder.Encode(playableTilesForLargeRunestoneMinAmount, buffer, offset);
            offset = DataEncoder.Encode(playableTilesForLargeRunestoneMaxAmount, buffer, offset);
            return offset;
        }

        public int Deserialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Decode(out playableTilesForSmallRunestoneMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out playableTilesForSmallRunestoneMaxAmount, buffer, offset);
            offset = DataEncoder.Decode(out playableTilesForLargeRunestoneMinAmount, buffer, offset);
            offset = DataEncoder.Decode(out playableTilesForLargeRunestoneMaxAmount, buffer, offset);
            return offset;
        }
    }

    public class NaturalResourceSpec : ISerialisable
    {
        public float surfaceMultiplier;
        public float shaftMultiplier;
        /// <summary>
        /// Starts at 1 for a new instance. Deserialise always overwrites it, so the default matters
        /// only for specs built in code.
        /// </summary>
        public float surfaceDensityMultiplier = 1f;

        public int Serialise(byte[] buffer, int offset)
        {
            offset = DataEncoder.Encode(surfaceMultiplier, buffer, offset);
            offset = DataEncoder.Encode(shaftMultiplier, buffer, offset);
            offset = DataEncoder.Encode(surfaceDensityMultiplier, buffer, offset);
            return offset;
        }

        public int Deserialise(byte[] buffer, int offset)
        {
            // Reads the three floats in the same order Serialise writes them.
            offset = DataEncoder.Decode(out surfaceMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out shaftMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out surfaceDensityMultiplier, buffer, offset);
            return offset;
        }
    }
}
