/*
 * Rebuilds a player's saved state by reading fields from a byte buffer one after another, with
 * each DataEncoder call taking the current offset and returning the position just past what it
 * read. Many reads sit behind checks on Game.instance.currentBundleVersion, so a save only
 * supplies the fields its version holds, and fields it lacks keep whatever value they had before
 * the call. The bytes are read in the order the checks appear in this method, not in version
 * order, so the sequence of reads is the format itself. Two older nested building-priority
 * dictionaries are converted into the current int-keyed form while reading. Notifications and the
 * tutorial manager get their player back-reference set after they are decoded. The file also
 * declares the player type, scheduled action and gameplay state enums.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Schema;
using System;

public partial class Player : ISerialisable
{
    #region Serialisation
    /// <summary>
    /// Reads every field in a fixed sequence, starting at offset, and returns the offset just past
    /// the last byte consumed so the caller can keep decoding from the same buffer. Each read
    /// starts where the previous one ended, so moving, adding or dropping any read without the same
    /// change in the stored bytes shifts every later field onto the wrong bytes.
    /// </summary>
    public virtual int Deserialise(byte[] buffer, int offset)
    {
        // zzz_type is the first value in the player's data, ahead of uid, and is read for every
        // save version.
        offset = DataEncoder.Decode(out zzz_type, buffer, offset);

        offset = DataEncoder.Decode(out uid, buffer, offset);
        // Saves below version 488 have no uid2 bytes, so uid2 is left unassigned and keeps the
        // value it had before this call.
        if (Game.instance.currentBundleVersion >= 488)
        { 
            offset = DataEncoder.Decode(out uid2, buffer, offset);
        }
        // gameId, name, seed and the three base energy values are read for every version, in this
        // order.
        offset = DataEncoder.Decode(out gameId, buffer, offset);
        offset = DataEncoder.Decode(out name, buffer, offset);
        offset = DataEncoder.Decode(out seed, buffer, offset);
        offset = DataEncoder.Decode(out energyPotential, buffer, offset);
        offset = DataEncoder.Decode(out energyGenerated, buffer, offset);
        offset = DataEncoder.Decode(out energyDemand, buffer, offset);
        // Version 86 adds a group of energy fields and version 113 adds one more in the middle of
        // that group. For example, version 100 reads energyPotentialIncConstruction,
        // energyDemandUnderConstruction and energyBalanceIncUnderConstruction but skips
        // energyBalance, while version 80 reads none of the four.
        if (Game.instance.currentBundleVersion >= 86) // Game SaveVersion v86 (Build pre2022.1.0000)
        {
            offset = DataEncoder.Decode(out energyPotentialIncConstruction, buffer, offset);
            offset = DataEncoder.Decode(out energyDemandUnderConstruction, buffer, offset);
            if (Game.instance.currentBundleVersion >= 113) // Game SaveVersion v113 (Build pre2022.1.0001)
            {
                offset = DataEncoder.Decode(out energyBalance, buffer, offset);
            }
            offset = DataEncoder.Decode(out energyBalanceIncUnderConstruction, buffer, offset);
        }

        // This overlay flag has no version check and is read for every save. The flags after it
        // are each added at a later version.
        offset = DataEncoder.Decode(out hasShownOverlayShaftMine, buffer, offset);
        if (Game.instance.currentBundleVersion >= 290) // Game SaveVersion v290 (Build pre2022.2.0000)
        {
            offset = DataEncoder.Decode(out hasShownOverlayHostileColony, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 301) // Game SaveVersion v301 (Build pre2022.2.0801)
        {
            offset = DataEncoder.Decode(out hasShownOverlayUnderAttack, buffer, offset);
            offset = DataEncoder.Decode(out hasShownOverlayWatchtowerCaptured, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 302) // Game SaveVersion v302 (Build pre2022.2.0901)
        {
            offset = DataEncoder.Decode(out hasShownOverlayWatchtowerLost, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 307) // Game SaveVersion v307 (Build pre2022.2.1601)
        {
            offset = DataEncoder.Decode(out hasShownOverlayFirstBoatConstructed, buffer, offset);
            offset = DataEncoder.Decode(out hasShownOverlayFirstExpeditionLoaded, buffer, offset);
            offset = DataEncoder.Decode(out hasShownOverlayFirstBoatRouteCreated, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 308) // Game SaveVersion v308 (Build pre2022.2.1701)
        {
            offset = DataEncoder.Decode(out hasShownOverlayCoalDiscovered, buffer, offset);
        }
        // Inside this block, version 346 adds one flag partway through. For example, version 345
        // reads MiningResearched, ResidenceUpgraded and WorkshopUpgraded, and skips
        // SurfaceMineUpgraded.
        if (Game.instance.currentBundleVersion >= 344) // Game SaveVersion v344 (Build pre2022.3.0501)
        {
            offset = DataEncoder.Decode(out hasShownOverlayMiningResearched, buffer, offset);
            offset = DataEncoder.Decode(out hasShownOverlayResidenceUpgraded, buffer, offset);
            if (Game.instance.currentBundleVersion >= 346) // Game SaveVersion v346 (Build pre2022.3.0601)
            {
                offset = DataEncoder.Decode(out hasShownOverlaySurfaceMineUpgraded, buffer, offset);
            }
            offset = DataEncoder.Decode(out hasShownOverlayWorkshopUpgraded, buffer, offset);
        }
        // This version 340 field is read after the version 344 block above. A version 344 save
        // therefore holds the four upgrade flags first and then
        // zzz_hasShownOverlayWatchtowerUpgrade, because file position, not version number, decides
        // the byte order.
        if (Game.instance.currentBundleVersion >= 340) // Game SaveVersion v340 (Build pre2022.3.0101)
        {
            offset = DataEncoder.Decode(out zzz_hasShownOverlayWatchtowerUpgrade, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 341) // Game SaveVersion v341 (Build pre2022.3.0201)
        {
            offset = DataEncoder.Decode(out shouldShowOverlayWatchtowerUpgrade, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 344) // Game SaveVersion v344 (Build pre2022.3.0501)
        {
            offset = DataEncoder.Decode(out shouldShowOverlaySurfaceMineUpgrade, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 345) // Game SaveVersion v345 (Build pre2022.3.0601)
        {
            offset = DataEncoder.Decode(out shouldShowOverlayShaftMineUnlock, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 352) // Game SaveVersion v352 (Build pre2022.3.0801)
        {
            offset = DataEncoder.Decode(out shouldShowOverlayGeneralUpgrade, buffer, offset);
        }

        // Read for every version, directly after the overlay flags.
        offset = DataEncoder.Decode(out zzz_energyPriorityBuildingsTypes, buffer, offset);

        offset = DataEncoder.Decode(out buildingConstructionPriorityDict, buffer, offset);
        // This dictionary is read through its own DecodeEnumIntByteDict call rather than the
        // generic Decode overload, so its bytes follow that decoder's layout.
        offset = DataEncoder.DecodeEnumIntByteDict(out itemTransportPriorities, buffer, offset);
        offset = DataEncoder.Decode(out itemConsumptionSourceTypePrioritiesDict, buffer, offset);
        offset = DataEncoder.Decode(out itemCategoryConsumptionSourceTypePrioritiesDict, buffer, offset);
        
        // Saves below version 296 hold no building-level consumption priorities. From 1304 onward
        // both dictionaries are read directly with int building keys. From 296 to 1303 they are
        // stored keyed by BuildingID and are converted below.
        if (Game.instance.currentBundleVersion >= 296) // Game SaveVersion v296 (Build pre2022.2.0801)
        {
            if (Game.instance.currentBundleVersion >= 1304) // SaveV1304 (Build pre2022.5.0000)
            {
                // The item dictionary comes before the category dictionary, in both the current
                // format and the older one.
                offset = DataEncoder.Decode(out itemConsumptionSourceTypeBuildingTypePrioritiesDict, buffer, offset);
                offset = DataEncoder.Decode(out itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict, buffer, offset);
            }
            else
            {
                // This local exists only to receive the older layout, keyed by BuildingID, before
                // it is merged into the int-keyed field.
                Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> oldFormatConsumptionSourceTypeBuildingPriorities;
                offset = DataEncoder.Decode(out oldFormatConsumptionSourceTypeBuildingPriorities, buffer, offset);
                // Each old entry is copied into
                // itemConsumptionSourceTypeBuildingTypePrioritiesDict, and any missing inner
                // dictionary is created on the way. For example, old item A, source S, building B
                // with priority 3 becomes field[A][S][(int)B] = 3. This branch never assigns the
                // field itself, so the field must already hold a dictionary when Deserialise is
                // called, and any entries it already has are kept unless a key is repeated.
                foreach (KeyValuePair<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> oItemTypePair in oldFormatConsumptionSourceTypeBuildingPriorities)
                {
                    foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<BuildingID, int>> oSourceTypePair in oItemTypePair.Value)
                    {
                        foreach (KeyValuePair<BuildingID, int> oPriorityPair in oSourceTypePair.Value)
                        {
                            Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>> bidDict;
                            // Looks up the item's source-type level and creates and stores it when
                            // absent, so the next lookup always has a dictionary to search.
                            if (!itemConsumptionSourceTypeBuildingTypePrioritiesDict.TryGetValue(oItemTypePair.Key, out bidDict))
                            {
                                bidDict = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>();
                                itemConsumptionSourceTypeBuildingTypePrioritiesDict[oItemTypePair.Key] = bidDict;
                            }
                            Dictionary<int, int> priorityDict;
                            if (!bidDict.TryGetValue(oSourceTypePair.Key, out priorityDict))
                            {
                                priorityDict = new Dictionary<int, int>();
                                // Storing through the outer field reaches the same bidDict object
                                // that was just fetched or inserted, so this equals adding the new
                                // dictionary to bidDict directly.
                                itemConsumptionSourceTypeBuildingTypePrioritiesDict[oItemTypePair.Key][oSourceTypePair.Key] = priorityDict;
                            }
                            // The BuildingID key is cast to its int value, which is the key type
                            // the current dictionaries use.
                            priorityDict[(int)oPriorityPair.Key] = oPriorityPair.Value;
                        }
                    }
                }

                // The category version of the same old layout follows the item version in the
                // buffer and is converted the same way into
                // itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict. That field must
                // likewise already hold a dictionary.
                Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> oldFormatCategoryConsumptionSourceTypeBuildingPriorities;
                offset = DataEncoder.Decode(out oldFormatCategoryConsumptionSourceTypeBuildingPriorities, buffer, offset);
                foreach (KeyValuePair<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> oItemCategoryTypePair in oldFormatCategoryConsumptionSourceTypeBuildingPriorities)
                {
                    foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<BuildingID, int>> oSourceTypePair in oItemCategoryTypePair.Value)
                    {
                        foreach (KeyValuePair<BuildingID, int> oPriorityPair in oSourceTypePair.Value)
                        {
                            Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>> bidDict;
                            if (!itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict.TryGetValue(oItemCategoryTypePair.Key, out bidDict))
                            {
                                bidDict = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>();
                                itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[oItemCategoryTypePair.Key] = bidDict;
                            }
                            Dictionary<int, int> priorityDict;
                            if (!bidDict.TryGetValue(oSourceTypePair.Key, out priorityDict))
                            {
                                priorityDict = new Dictionary<int, int>();
                                itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[oItemCategoryTypePair.Key][oSourceTypePair.Key] = priorityDict;
                            }
                            priorityDict[(int)oPriorityPair.Key] = oPriorityPair.Value;
                        }
                    }
                }
            }
        }

        // Building production settings and the residence balance use dedicated decoders instead of
        // the generic Decode overload.
        offset = DataEncoder.DecodeEnumEnumDict(out globalBuildingProductionSettings, buffer, offset);
        offset = DataEncoder.DecodeByteToInt(out globalResidenceBalance, buffer, offset);
        offset = DataEncoder.Decode(out itemHasProducedDict, buffer, offset);
        offset = DataEncoder.Decode(out itemCategoryHasProducedDict, buffer, offset);
        // The version 1708 field is read before the version 1706 field. For example, a version
        // 1707 save supplies itemTotalProducedDict but not itemFirstProducedTickDict.
        if (Game.instance.currentBundleVersion >= 1708) // SaveV1708 (Build pre2022.5.2201)
        {
            offset = DataEncoder.Decode(out itemFirstProducedTickDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1706) // SaveV1706 (Build pre2022.5.2101)
        {
            offset = DataEncoder.Decode(out itemTotalProducedDict, buffer, offset);
        }
        // The current quantity, the change and the daily history per item are read for every
        // version.
        offset = DataEncoder.Decode(out itemQuantityDict, buffer, offset);
        offset = DataEncoder.Decode(out itemQuantityChangeDict, buffer, offset);
        offset = DataEncoder.Decode(out itemQuantityDayHistoryDict, buffer, offset);
        // From version 208, the day and week histories are read, followed by the week-record
        // counter. Version 325 inserts the month histories before that counter. For example,
        // version 300 reads the category day, item week and category week histories and then
        // countSinceItemQuantityLastWeekRecord.
        if (Game.instance.currentBundleVersion >= 208) // Game SaveVersion v208 (Build pre2022.1.0000)
        {   // Offer Saveload support
            offset = DataEncoder.Decode(out itemCategoryQuantityDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemQuantityWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryQuantityWeekHistoryDict, buffer, offset);
            if (Game.instance.currentBundleVersion >= 325) // Game SaveVersion v325 (Build pre2022.2.2401)
            {   // Offer Saveload support
                offset = DataEncoder.Decode(out itemQuantityMonthHistoryDict, buffer, offset);
                offset = DataEncoder.Decode(out itemCategoryQuantityMonthHistoryDict, buffer, offset);
            }
            offset = DataEncoder.Decode(out countSinceItemQuantityLastWeekRecord, buffer, offset);
        }
        // From version 209, sixteen rate histories follow in a fixed order: production before
        // consumption, and within each, item current, item maximum, category current and category
        // maximum, with day before week. The week-record counter for rates comes last.
        if (Game.instance.currentBundleVersion >= 209) // Game SaveVersion v209 (Build pre2022.1.0001)
        {
            offset = DataEncoder.Decode(out itemCurrentProductionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCurrentProductionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemMaximumProductionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemMaximumProductionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryCurrentProductionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryCurrentProductionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryMaximumProductionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryMaximumProductionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCurrentConsumptionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCurrentConsumptionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemMaximumConsumptionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemMaximumConsumptionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryCurrentConsumptionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryCurrentConsumptionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryMaximumConsumptionRateDayHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out itemCategoryMaximumConsumptionRateWeekHistoryDict, buffer, offset);
            offset = DataEncoder.Decode(out countSinceItemCurrentRateLastWeekRecord, buffer, offset);
        }
        
        // The demand lists are decoded through DecodeExtList, one element type per list. Each list
        // is followed by its urgent-demand building hashes and counts.
        offset = DataEncoder.Decode(out itemCategoryQuantityDict, buffer, offset);
        offset = DataEncoder.DecodeExtList<ItemDemand>(out itemDemands, buffer, offset);
        offset = DataEncoder.Decode(out itemUrgentDemandBuildingUIdHashDict, buffer, offset);
        offset = DataEncoder.Decode(out itemUrgentDemandBuildingCountDict, buffer, offset);
        offset = DataEncoder.DecodeExtList<ItemCategoryDemand>(out itemCategoryDemands, buffer, offset);
        offset = DataEncoder.Decode(out itemCategoryUrgentDemandBuildingUIdHashes, buffer, offset);
        offset = DataEncoder.Decode(out itemCategoryUrgentDemandBuildingCounts, buffer, offset);
        offset = DataEncoder.Decode(out residenceSatisfactionCounts, buffer, offset);
        if (Game.instance.currentBundleVersion >= 88) // Game SaveVersion v88 (Build pre2022.1.0001)
        {
            // Fields prefixed pp are decoded as UIds. Nothing in this method turns them into
            // entity references.
            offset = DataEncoder.DecodeEntities(out ppUnsatisfiedResidencesUIds, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 301) // Game SaveVersion v301 (Build pre2022.2.0801)
        {
            offset = DataEncoder.DecodeEntityDict(out ppResearchingTechUIdDict, buffer, offset);
        }

        offset = DataEncoder.Decode(out researchedTechHash, buffer, offset);
        if (Game.instance.currentBundleVersion >= 1413) // Game SaveVersion v1413 (Build pre2022.3.2501)
        {
            offset = DataEncoder.Decode(out researchRepeatedCountDict, buffer, offset);
        }
        offset = DataEncoder.DecodeExtList<UserCommand>(out userCommands, buffer, offset);
        // The decoded notifications do not carry their owning player. The loop below points each
        // one back at this instance, and the order in which it visits them makes no difference.
        offset = DataEncoder.DecodeList<Notification>(out zzz_notifications, buffer, offset);
        // Update the notification's reference to self
        for (int i = (zzz_notifications.Count - 1); i >= 0; --i)
        {
            zzz_notifications[i].player = this;
        }
        // The display mode is stored as one byte and cast to the enum. C# allows that cast even
        // when the byte matches no defined member, so an unknown value is kept rather than
        // rejected.
        byte inGameEntityInfoModeVal;
        offset = DataEncoder.Decode(out inGameEntityInfoModeVal, buffer, offset);
        inGameEntityInfoMode = (GameUI.InGameEntityInfoMode)inGameEntityInfoModeVal;

        // The tutorial manager reads its own part of the same buffer and returns the offset past
        // it. It is called on the existing instance rather than created here, so tutorialManager
        // must already exist. Its player reference is set only afterwards.
        offset = tutorialManager.Deserialise(buffer, offset);
        tutorialManager.player = this;

        offset = DataEncoder.Decode(out colourId, buffer, offset);
        // Nested player data objects are decoded with DecodeObj, each into its typed field.
        // traderData is read only from version 213, between cashMoneyData and relationships.
        offset = DataEncoder.DecodeObj<PlayerGameCompleteData>(out gameCompleteData, buffer, offset);
        offset = DataEncoder.DecodeObj<PlayerCashMoneyData>(out cashMoneyData, buffer, offset);
        if (Game.instance.currentBundleVersion >= 213) // Game SaveVersion v213 (Build pre2022.1.0001)
        {
            offset = DataEncoder.DecodeObj<PlayerTraderData>(out traderData, buffer, offset);
        }
        offset = DataEncoder.DecodeList<PlayerRelationship>(out relationships, buffer, offset);
        if (Game.instance.currentBundleVersion >= 248) // Game SaveVersion v248 (Build pre2022.1.0001)
        {
            // isAtWar sits between the relationships list and the AI object, and it only exists
            // from version 248.
            offset = DataEncoder.Decode(out isAtWar, buffer, offset);
        }
        offset = DataEncoder.DecodeObj<AILogic>(out ai, buffer, offset);

        // customLogs, energyMultiplier and nextEnergyTimestamp are read for every version.
        offset = DataEncoder.Decode(out customLogs, buffer, offset);
        offset = DataEncoder.Decode(out energyMultiplier, buffer, offset);
        offset = DataEncoder.Decode(out nextEnergyTimestamp, buffer, offset);
        // The fog-of-war bounds are read as min X, max X, min Y, max Y. Saves below version 66
        // leave all four at their prior values.
        if (Game.instance.currentBundleVersion >= 66)
        {
            offset = DataEncoder.Decode(out minFogOfWarX, buffer, offset);
            offset = DataEncoder.Decode(out maxFogOfWarX, buffer, offset);
            offset = DataEncoder.Decode(out minFogOfWarY, buffer, offset);
            offset = DataEncoder.Decode(out maxFogOfWarY, buffer, offset);
        }
        offset = DataEncoder.Decode(out availableTreeCount, buffer, offset);
        if (Game.instance.currentBundleVersion >= 240) // Game SaveVersion v240 (Build pre2022.2.1501)
        {
            offset = DataEncoder.Decode(out availableGrownTreeCount, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 765) // Game SaveVersion v765 (Build pre2022.3.2802)
        {
            offset = DataEncoder.Decode(out treesPlantedCount, buffer, offset);
        }
        // The natural resource group dictionary uses the generic Decode<NaturalResourceGroup>
        // overload, which is selected by its value type.
        offset = DataEncoder.Decode(out availableNaturalResourceCount, buffer, offset);
        offset = DataEncoder.Decode<NaturalResourceGroup>(out availableNaturalResourceGroupDict, buffer, offset);
        if (Game.instance.currentBundleVersion >= 236) // Game SaveVersion v236 (Build pre2022.1.0001)
        {
            // From version 236, five visibility and availability lookups for natural resources
            // follow in this fixed order.
            offset = DataEncoder.Decode(out visibleNaturalResourceCount, buffer, offset);
            offset = DataEncoder.Decode(out visibleNaturalResourceGroupIdDict, buffer, offset);
            offset = DataEncoder.Decode(out visibleMountainNaturalResourceMineUIdDict, buffer, offset);
            offset = DataEncoder.Decode(out availableNaturalResourceGroupBuildingUIdsDict, buffer, offset);
            offset = DataEncoder.Decode(out availableNaturalResourceGroupIdsHashDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 241) // Game SaveVersion v241 (Build pre2022.2.1501)
        {
            offset = DataEncoder.DecodeEntities(out ppAvailableMountainNaturalResourceMinesDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 124)
        {
            offset = DataEncoder.Decode(out zzz_currentAge, buffer, offset);
        }
        // Version 130 adds two fields through two consecutive checks. They are read as
        // residenceSatisfactionAgeCountDict and then militarySize.
        if (Game.instance.currentBundleVersion >= 130)
        {
            offset = DataEncoder.Decode(out residenceSatisfactionAgeCountDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 130)
        {
            offset = DataEncoder.Decode(out militarySize, buffer, offset);
        }
        // From version 131, the spendable-energy fields are read, with maxSpendableEnergy inserted
        // after zzz_spendableEnergy only from version 146. Below 131, all five fields in this
        // block, including scoutCount, are skipped.
        if (Game.instance.currentBundleVersion >= 131)
        {
            offset = DataEncoder.Decode(out zzz_spendableEnergy, buffer, offset);
            if (Game.instance.currentBundleVersion >= 146) // Game SaveVersion v146 (Build pre2022.1.0200)
            {   // Add SaveLoad support for "maxSpendableEnergy"
                offset = DataEncoder.Decode(out zzz_maxSpendableEnergy, buffer, offset);
            }
            offset = DataEncoder.Decode(out lastSpendableEnergyGain, buffer, offset);
            offset = DataEncoder.Decode(out lastSpendableEnergyPotentialGain, buffer, offset);
            offset = DataEncoder.Decode(out scoutCount, buffer, offset);
        }
        // Religious points come before technology points, and both use the same PlayerPointsData
        // type.
        if (Game.instance.currentBundleVersion >= 135) // Game SaveVersion v135 (Build pre2022.1.0200)
        {
            offset = DataEncoder.DecodeObj<PlayerPointsData>(out religousPointsData, buffer, offset);
            offset = DataEncoder.DecodeObj<PlayerPointsData>(out technologyPointsData, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 150) // Game SaveVersion v150 (Build pre2022.2.0101)
        {   // Add support for Mountain Forestry
            offset = DataEncoder.Decode<FloorIntVector2>(out forestryLayersCoordsHash, buffer, offset);
        }
        // From version 181, the advice queue and the current advice items are read. Version 270
        // places completedAdviceHash between them.
        if (Game.instance.currentBundleVersion >= 181) // Game SaveVersion v181 (Build pre2022.2.0702)
        {   // Add support for Advice
            offset = DataEncoder.Decode(out adviceTypeQueue, buffer, offset);
            if (Game.instance.currentBundleVersion >= 270) // Game SaveVersion v270 (Build pre2022.2.0801)
            {   // Add support for completedAdviceHash
                offset = DataEncoder.Decode(out completedAdviceHash, buffer, offset);
            }
            offset = DataEncoder.DecodeList<PlayerAdviceItem>(out currentAdviceItems, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 213) // Game SaveVersion v213 (Build pre2022.1.0001)
        {
            offset = DataEncoder.Decode(out buildingCountLimitDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 238) // Game SaveVersion v238 (Build pre2022.1.0001)
        {
            offset = DataEncoder.Decode(out availableFertileLayersCount, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 252) // Game SaveVersion v252 (Build pre2022.1.0202)
        {
            // Version 252 adds discoveredLandMasses and then colonyName, through two separate
            // checks.
            offset = DataEncoder.Decode(out discoveredLandMasses, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 252) // Game SaveVersion v252 (Build pre2022.1.0202)
        {
            offset = DataEncoder.Decode(out colonyName, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 260) // Game SaveVersion v260 (Build pre2022.2.0301)
        {   // Add support for handing over ownership of a leaving settlers's tiles
            offset = DataEncoder.DecodeList<FloorIntVector2>(out ccOwnedTileCoords, buffer, offset);
        }
        // Version 330 adds six fields in two consecutive blocks: the item arrival records and
        // journey-time values first, then the productivity and production-rate histories.
        if (Game.instance.currentBundleVersion >= 330) // Game SaveVersion v330 (Build pre2022.2.2201)
        {
            offset = DataEncoder.Decode<BuildingItemArrivalRecord>(out recentBuildingItemArrivalRecords, buffer, offset);
            offset = DataEncoder.Decode(out recentProductionItemArrivalInTimeCount, buffer, offset);
            offset = DataEncoder.Decode(out globalProductionItemJourneyTimeFactor, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 330) // Game SaveVersion v330 (Build pre2022.2.2201)
        {
            offset = DataEncoder.Decode(out globalProductivityHistory, buffer, offset);
            offset = DataEncoder.Decode(out globalResourceProductionRateHistory, buffer, offset);
            offset = DataEncoder.Decode(out lastGlobalProductivityCheckTick, buffer, offset);
        }

        // From here the version checks are not in ascending order. For example, a version 300 save
        // reads globalProductivity, globalResourceProductionRate,
        // highestGlobalResourceProductionRate and blockedRoadsCount, and skips the 312 and 313
        // fields between them.
        if (Game.instance.currentBundleVersion >= 263) // Game SaveVersion v263 (Build pre2022.2.0501)
        {
            offset = DataEncoder.Decode(out globalProductivity, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 312) // Game SaveVersion v312 (Build pre2022.2.1401)
        {
            offset = DataEncoder.Decode(out wholeGameGlobalProductivityValue, buffer, offset);
            offset = DataEncoder.Decode(out wholeGameGlobalProductivityCount, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 270) // Game SaveVersion v270 (Build pre2022.2.0801)
        {
            offset = DataEncoder.Decode(out globalResourceProductionRate, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 296) // Game SaveVersion v296 (Build pre2022.2.0801)
        {
            offset = DataEncoder.Decode(out highestGlobalResourceProductionRate, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 270) // Game SaveVersion v270 (Build pre2022.2.0801)
        {
            offset = DataEncoder.Decode(out blockedRoadsCount, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 312) // Game SaveVersion v312 (Build pre2022.2.1401)
        {
            offset = DataEncoder.Decode(out maxBlockedRoadsCount, buffer, offset);
            offset = DataEncoder.Decode(out blockedRoadsUnitUIdsHash, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 313) // Game SaveVersion v313 (Build pre2022.2.1501)
        {
            offset = DataEncoder.Decode(out totalItemsProduced, buffer, offset);
        }
        // The prioritised-building UIds are decoded as entities here, like the other pp fields,
        // and are not resolved.
        if (Game.instance.currentBundleVersion >= 304) // Game SaveVersion v304 (Build pre2022.2.1101)
        {
            offset = DataEncoder.DecodeEntities(out ppPrioritisedBuildingUIdDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 314) // Game SaveVersion v314 (Build pre2022.2.1501)
        {
            offset = DataEncoder.Decode(out gameplayState, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 331) // Game SaveVersion v331 (Build pre2022.2.2501)
        {
            offset = DataEncoder.Decode<FloorIntVector2>(out availableMilitaryCoordHash, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 331) // Game SaveVersion v331 (Build pre2022.2.2501)
        {
            offset = DataEncoder.DecodeEntities(out ppAvailableFishUIds, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 340) // Game SaveVersion v340 (Build pre2022.3.0101)
        {
            offset = DataEncoder.Decode(out lastSelectedBuildingAgeDict, buffer, offset);
        }
        // From version 537, the current transport connection UId is read ahead of the connection
        // list.
        if (Game.instance.currentBundleVersion >= 537) // Game SaveVersion v537 (Build pre2022.2.2601)
        {
            offset = DataEncoder.Decode(out currentTransportConnectionUId, buffer, offset);
            offset = DataEncoder.DecodeExtList<TransportConnection>(out transportConnections, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 543) // Game SaveVersion v543 (Build pre2022.3.0201)
        {
            offset = DataEncoder.Decode(out hasFreeRoadPostPlacement, buffer, offset);
        }
        // The train signal list comes before the current signal UId counter.
        if (Game.instance.currentBundleVersion >= 664) // Game SaveVersion v664 (Build pre2022.3.1101)
        {
            offset = DataEncoder.DecodeList<TrainSignalBlock>(out trainSignals, buffer, offset);
            offset = DataEncoder.Decode(out currentTrainSignalUId, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 750) // Game SaveVersion v750 (Build pre2022.3.2501)
        {
            offset = DataEncoder.DecodeObj<AI2LogicData>(out ai2, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 765) // Game SaveVersion v765 (Build pre2022.3.2802)
        {
            offset = DataEncoder.Decode(out hasManuallyDestroyedItem, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 783) // Game SaveVersion v783 (Build pre2022.4.0201)
        {
            offset = DataEncoder.Decode(out hasProducedEnergyL1AtHouseYet, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 870) // Game SaveVersion v870 (Build pre2022.4.0601)
        {
            offset = DataEncoder.Decode(out verificationNum, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 881) // Game SaveVersion v881 (Build pre2022.4.0701)
        {
            offset = DataEncoder.Decode(out victoryTick, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 883) // Game SaveVersion v883 (Build pre2022.4.0701)
        {
            offset = DataEncoder.Decode(out vCount, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 956) // Game SaveVersion v956 (Build pre2022.4.0801)
        {
            offset = DataEncoder.Decode<CameraView>(out jumpLocationCameraViewDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 975) // Game SaveVersion v975 (Build pre2022.4.1501)
        {
            offset = DataEncoder.Decode(out buildingAvailabilityHash, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 979) // Game SaveVersion v979 (Build pre2022.4.1501)
        {
            offset = DataEncoder.Decode(out proximityBoostMultipler, buffer, offset);
        }
        // From version 1044, eight multipliers are read in this fixed order. Version 1045 adds the
        // vehicle speed multiplier and the per-building production speed dictionary.
        if (Game.instance.currentBundleVersion >= 1044) // Game SaveVersion v1044 (Build pre2022.4.2101)
        {
            offset = DataEncoder.Decode(out floraGrowthMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out constructionSpeedMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out arrowDamageMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out cannonballDamageMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out armourDamageReductionMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out repairHitPointMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out miningSpeedMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out researchSpeedMultiplier, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1045) // Game SaveVersion v1045 (Build pre2022.4.2201)
        {
            offset = DataEncoder.Decode(out vehicleSpeedMultiplier, buffer, offset);
            offset = DataEncoder.Decode(out buildingProductionSpeedMultiplierDict, buffer, offset);
        }
        // The fixed overlay coordinate dictionary comes first, followed by the display-type and
        // colour-type selections.
        if (Game.instance.currentBundleVersion >= 1321) // SaveV1321 (Build pre2022.4.0601)
        {
            offset = DataEncoder.Decode<PlayerFixedOverlayCoordEntry>(out fixedOverlayCoordDict, buffer, offset);
            offset = DataEncoder.Decode(out currentFixedOverlayCoordEntryDisplayType, buffer, offset);
            offset = DataEncoder.Decode(out currentFixedOverlayCoordEntryColourType, buffer, offset);
        }
        // The && binds tighter than ||, so the condition is (version 1242 to 1299) or (version
        // 1337 and above). For example, 1250 and 1340 read researchStatEntries, but 1310 does not.
        if (Game.instance.currentBundleVersion >= 1242 && Game.instance.currentBundleVersion < 1300 || Game.instance.currentBundleVersion >= 1337)
        {   // Only add researchStatEntries if it exists in that patch version
            offset = DataEncoder.DecodeList<PlayerResearchStatsEntry>(out researchStatEntries, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1345) // SaveV1345 (Build pre2022.5.0900)
        {
            offset = DataEncoder.Decode(out ppVanquisherPlayerId, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1371) // SaveV1371 (Build pre2022.5.0900)
        {
            offset = DataEncoder.Decode(out bannedMilitaryCoordBuildingUIdDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1411) // SaveV1411
        {
            offset = DataEncoder.Decode(out didConcede, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1413) // SaveV1413 (Build pre2022.5.2700)
        {
            offset = DataEncoder.Decode(out landRouteSpeedBoost, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1434) // SaveV1434 (Build pre2022.5.2900)
        {
            offset = DataEncoder.Decode(out boatSpeedBoost, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1451) // SaveV1451 (Build pre2022.6.0900)
        {
            offset = DataEncoder.Decode(out visibleWaterContentUIdDict, buffer, offset);
            offset = DataEncoder.Decode(out visibleWaterContentGroupIdDict, buffer, offset);
        }
        // The version 1474 field comes before the version 1464 field. A version 1470 save
        // therefore supplies debugFloorTileLayerEntries but not victoryPointData.
        if (Game.instance.currentBundleVersion >= 1474) // SaveV1474 (Build pre2022.5.1201)
        {
            offset = DataEncoder.DecodeObj<PlayerVictoryPointData>(out victoryPointData, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1464) // SaveV1464 (Build pre2022.5.2501)
        {
            offset = DataEncoder.DecodeList<PlayerDebugFloorTileLayerEntry>(out debugFloorTileLayerEntries, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1654) // SaveV1654 (Build pre2022.5.1801)
        {
            offset = DataEncoder.Decode(out tradeTerminalItemSuppliedDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1737) // SaveV1737 (Build pre2022.5.2201)
        {
            offset = DataEncoder.Decode(out floraAvailableCountDict, buffer, offset);
        }
        // Returns the position just after floraAvailableCountDict, or after the last field present
        // in this save's version.
        return offset;
    }
    #endregion

    /// <summary>
    /// Explicit values keep each member's number fixed, even if the members are reordered.
    /// </summary>
    public enum Type
    {
        Human = 0,
        AI = 1
    }

    /// <summary>
    /// Values come in groups with gaps: 1 to 10, 20 to 21, 30, 50, 60 and 200. A new member can go
    /// into a gap without renumbering any existing member.
    /// </summary>
    public enum Action
    {
        AI_Process_Priority_Default = 1,
        Process_Item_History = 2,
        Check_Notification_Expirations = 3,
        Game_Time_Up = 4,
        Recheck_Item_Exports = 5,
        Process_Spendable_Energy = 6,
        Process_Religous_Points = 7,
        Check_Advice = 8,
        Calculate_Global_Productivity = 9,
        Process_Cash_Money_Records = 10,

        AI_Process_Priority_High = 20,
        AI_Process_Priority_Low = 21,
        
        AI2_Process_Job = 30,

        Process_Item_Rates_History = 50,
        Recheck_Victory_Conditions = 60,

        Check_Market_Contracts = 200,
    }

    /// <summary>
    /// Active has the value 0, so a zero-initialised GameplayState reads as Active.
    /// </summary>
    public enum GameplayState
    {
        Active = 0,
        Defeated = 1
    }
}
