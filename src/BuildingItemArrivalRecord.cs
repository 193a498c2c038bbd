using System.Collections.Generic;

/// <summary>
/// One item delivery, with its timing compared against the consumer's expected rate.
/// </summary>
public class BuildingItemArrivalRecord : ISerialisable
{
    /// <summary>
    /// Thresholds on journeyTimeFactor: 0.75 of the expected time counts as a warning, and 1.0 or
    /// more as an alert.
    /// </summary>
    public const float WARNING_THRESHOLD = 0.75f;
    public const float ALERT_THRESHOLD = 1.0f;
    #region Variables
    //Item Type:
    public ItemID itemTypeId;                   //If the itemType is ItemID._NONE, this entry is for a category instead.
    public Item.Category itemCategory;          //What category was consumed by this building?

    //Journey data
    public ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.None;
    public int itemUId = -1;
    public int sourceBuildingUId = -1;          //What building was the source.
    public int lastStorageBuildingUId = -1;
    public int destinationBuildingUId = -1;     //What building was the destination.
    public List<int> zzz_journeyFlagUIds = new List<int>();
    public List<FloorTileLayerRef> journeyLayerRefs = new List<FloorTileLayerRef>();
    public int arrivalTick;                     //On what tick did this arrive at the destination building?
    public int journeyTicks;                    //How many ticks did this take?
    /// <summary>
    /// -1 means no production consumption stat matched the item, so no expected time could be
    /// worked out.
    /// </summary>
    public float journeyTimeFactor;             //How many 'recipe processes' was this journey duration from the recipe's duration?
                                                //If this is 1.0, that means it took exactly as expected. If it was 2.0, that means it took twice as long as expected - i.e. the recipe consumes twice as fast.
                                                //Expected journeyTicks = 1800 / (recipe.sizePerDayPerUnit / recipe.itemAmount) * 2         //Note that for energy, it's four (4) not two (2).

    #endregion

    public override string ToString()
    {
        return "BuildingItemArrivalRecord[" + itemTypeId.ToString() + "][" + itemCategory.ToString() + ", destinationBuildingUId:" + destinationBuildingUId.ToString() + "] - journeyTicks:" + journeyTicks.ToString() + ", journeyTimeFactor:" + journeyTimeFactor.ToString();
    }

    #region Serialising / Deserialisation.
    /// <summary>
    /// The write order must match the version-gated read order in Deserialise.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(itemCategory, buffer, offset);
        offset = DataEncoder.Encode(sourceType, buffer, offset);
        offset = DataEncoder.Encode(itemUId, buffer, offset);
        offset = DataEncoder.Encode(sourceBuildingUId, buffer, offset);
        offset = DataEncoder.Encode(lastStorageBuildingUId, buffer, offset);
        offset = DataEncoder.Encode(destinationBuildingUId, buffer, offset);
        offset = DataEncoder.Encode(arrivalTick, buffer, offset);
        offset = DataEncoder.Encode(journeyTicks, buffer, offset);
        offset = DataEncoder.Encode(journeyTimeFactor, buffer, offset);
        offset = DataEncoder.EncodeList(journeyLayerRefs, buffer, offset);
        // Written last, and Deserialise reads it with no version gate.
        offset = DataEncoder.Encode(zzz_journeyFlagUIds, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out itemCategory, buffer, offset);
        // Fields added in later bundles are read only from saves that have them; otherwise the
        // defaults of -1 or None stay.
        if (Game.instance.currentBundleVersion >= 634)
        {
            offset = DataEncoder.Decode(out sourceType, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 633)
        {
            offset = DataEncoder.Decode(out itemUId, buffer, offset);
        }
        offset = DataEncoder.Decode(out sourceBuildingUId, buffer, offset);
        if (Game.instance.currentBundleVersion >= 634)
        {
            offset = DataEncoder.Decode(out lastStorageBuildingUId, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 330)
        {
            offset = DataEncoder.Decode(out destinationBuildingUId, buffer, offset);
        }
        offset = DataEncoder.Decode(out arrivalTick, buffer, offset);
        offset = DataEncoder.Decode(out journeyTicks, buffer, offset);
        if (Game.instance.currentBundleVersion >= 330)
        {
            offset = DataEncoder.Decode(out journeyTimeFactor, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 330)
        {
            offset = DataEncoder.DecodeList(out journeyLayerRefs, buffer, offset);
        }

        offset = DataEncoder.Decode(out zzz_journeyFlagUIds, buffer, offset);

        return offset;
    }
    #endregion
}
