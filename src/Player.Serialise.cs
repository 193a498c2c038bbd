/*
 * Writes a Player's state into a caller-supplied byte array as one flat run of fields, all laid
 * down by DataEncoder at a running offset that each call returns, moved past what it wrote. The
 * order of the calls is the order of the fields in the buffer, so a decoder must read them back in
 * that same order; adding, removing or moving any line changes the layout. The fields fall into
 * labelled groups, and after each group RecordSerialiseTimestamp gets the label, the group's start
 * position and the current offset. Nested objects such as the tutorial manager, the AI objects and
 * the data objects write themselves with the same buffer-and-offset convention, inline at the
 * point where they are called.
 */
using UnityEngine;

public partial class Player : ISerialisable {
	#region Initialise/Destroy by Another Class
	/// <summary>
	/// Starts writing at offset and returns the position just past the last byte written, so the
	/// caller can go on from there. This method never checks the array's length, so the buffer must
	/// already be large enough for everything below.
	/// </summary>
	public virtual int Serialise(byte[] buffer, int offset) {
		// Holds the start of the current group. It is passed by ref to each
		// RecordSerialiseTimestamp call, which may move it, so a later call can be given the start
		// of its own group rather than the start of the whole player.
		int lastTimestamp = offset;

		//PLAYER 1
		offset = DataEncoder.Encode(zzz_type, buffer, offset);
		offset = DataEncoder.Encode(uid, buffer, offset);
		offset = DataEncoder.Encode(uid2, buffer, offset);
		offset = DataEncoder.Encode(gameId, buffer, offset);
		offset = DataEncoder.Encode(name, buffer, offset);
		offset = DataEncoder.Encode(seed, buffer, offset);

		offset = DataEncoder.Encode(energyPotential, buffer, offset);
		offset = DataEncoder.Encode(energyGenerated, buffer, offset);
		offset = DataEncoder.Encode(energyDemand, buffer, offset);
		offset = DataEncoder.Encode(energyPotentialIncConstruction, buffer, offset);
		offset = DataEncoder.Encode(energyDemandUnderConstruction, buffer, offset);
		offset = DataEncoder.Encode(energyBalance, buffer, offset);
		offset = DataEncoder.Encode(energyBalanceIncUnderConstruction, buffer, offset);

		// The helper gets neither the buffer nor offset by ref, and its result is not assigned, so
		// offset is unchanged by it. The label strings are only passed to the helper and do not
		// affect the byte layout; they jump from PLAYER 4 to PLAYER 15 without any effect on what
		// is written.
		RecordSerialiseTimestamp("PLAYER 1", ref lastTimestamp, offset);

		//PLAYER 2
		offset = DataEncoder.Encode(hasShownOverlayShaftMine, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayHostileColony, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayUnderAttack, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayWatchtowerCaptured, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayWatchtowerLost, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayFirstBoatConstructed, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayFirstExpeditionLoaded, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayFirstBoatRouteCreated, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayCoalDiscovered, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayMiningResearched, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayResidenceUpgraded, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlayWorkshopUpgraded, buffer, offset);
		offset = DataEncoder.Encode(hasShownOverlaySurfaceMineUpgraded, buffer, offset);
		// Fields prefixed zzz_ are still written here and hold their place in the sequence.
		// Dropping one would shift every later field and break decoding of data already saved.
		offset = DataEncoder.Encode(zzz_hasShownOverlayWatchtowerUpgrade, buffer, offset);
		offset = DataEncoder.Encode(shouldShowOverlayWatchtowerUpgrade, buffer, offset);
		offset = DataEncoder.Encode(shouldShowOverlaySurfaceMineUpgrade, buffer, offset);
		offset = DataEncoder.Encode(shouldShowOverlayShaftMineUnlock, buffer, offset);
		offset = DataEncoder.Encode(shouldShowOverlayGeneralUpgrade, buffer, offset);

		offset = DataEncoder.Encode(zzz_energyPriorityBuildingsTypes, buffer, offset);

		offset = DataEncoder.Encode(buildingConstructionPriorityDict, buffer, offset);


		// This dictionary goes through its own DataEncoder method instead of the generic Encode
		// overload, so the decoder must use the method that matches this one and not the generic
		// one.
		offset = DataEncoder.EncodeEnumIntByteDict(itemTransportPriorities, buffer, offset);

		RecordSerialiseTimestamp("PLAYER 2", ref lastTimestamp, offset);

		//PLAYER 3
		offset = DataEncoder.Encode(itemConsumptionSourceTypePrioritiesDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryConsumptionSourceTypePrioritiesDict, buffer, offset);
		offset = DataEncoder.Encode(itemConsumptionSourceTypeBuildingTypePrioritiesDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict, buffer, offset);
		offset = DataEncoder.EncodeEnumEnumDict(globalBuildingProductionSettings, buffer, offset);
		
		RecordSerialiseTimestamp("PLAYER 3", ref lastTimestamp, offset);
		
		// Written with EncodeIntToByte rather than Encode, so the stored form of this int differs
		// from the plain int fields, and it must be read back with the method that matches.
		offset = DataEncoder.EncodeIntToByte(globalResidenceBalance, buffer, offset);

		offset = DataEncoder.Encode(itemHasProducedDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryHasProducedDict, buffer, offset);

		offset = DataEncoder.Encode(itemFirstProducedTickDict, buffer, offset);
		offset = DataEncoder.Encode(itemTotalProducedDict, buffer, offset);

		offset = DataEncoder.Encode(itemQuantityDict, buffer, offset);
		offset = DataEncoder.Encode(itemQuantityChangeDict, buffer, offset);
		offset = DataEncoder.Encode(itemQuantityDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryQuantityDayHistoryDict, buffer, offset);

		offset = DataEncoder.Encode(itemQuantityWeekHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryQuantityWeekHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemQuantityMonthHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryQuantityMonthHistoryDict, buffer, offset);

		RecordSerialiseTimestamp("PLAYER 4", ref lastTimestamp, offset);
		
		offset = DataEncoder.Encode(countSinceItemQuantityLastWeekRecord, buffer, offset);

		offset = DataEncoder.Encode(itemCurrentProductionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCurrentProductionRateWeekHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemMaximumProductionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemMaximumProductionRateWeekHistoryDict, buffer, offset);

		offset = DataEncoder.Encode(itemCategoryCurrentProductionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryCurrentProductionRateWeekHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryMaximumProductionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryMaximumProductionRateWeekHistoryDict, buffer, offset);

		offset = DataEncoder.Encode(itemCurrentConsumptionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCurrentConsumptionRateWeekHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemMaximumConsumptionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemMaximumConsumptionRateWeekHistoryDict, buffer, offset);

		offset = DataEncoder.Encode(itemCategoryCurrentConsumptionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryCurrentConsumptionRateWeekHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryMaximumConsumptionRateDayHistoryDict, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryMaximumConsumptionRateWeekHistoryDict, buffer, offset);
		
		offset = DataEncoder.Encode(countSinceItemCurrentRateLastWeekRecord, buffer, offset);

		offset = DataEncoder.Encode(itemCategoryQuantityDict, buffer, offset);

		// EncodeExtList, EncodeList, EncodeEntities, EncodeEntityDict and EncodeObj are each
		// chosen per field. Changing a field from one to another changes its bytes, even when the
		// field's value stays the same.
		offset = DataEncoder.EncodeExtList<ItemDemand>(itemDemands, buffer, offset);
		offset = DataEncoder.Encode(itemUrgentDemandBuildingUIdHashDict, buffer, offset);
		offset = DataEncoder.Encode(itemUrgentDemandBuildingCountDict, buffer, offset);
		
		offset = DataEncoder.EncodeExtList<ItemCategoryDemand>(itemCategoryDemands, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryUrgentDemandBuildingUIdHashes, buffer, offset);
		offset = DataEncoder.Encode(itemCategoryUrgentDemandBuildingCounts, buffer, offset);

		offset = DataEncoder.Encode(residenceSatisfactionCounts, buffer, offset);

		// Building collections are written through EncodeEntities instead of being encoded field
		// by field, so what is stored here depends on how that method represents each entity.
		offset = DataEncoder.EncodeEntities<Building>(unsatisfiedResidences, buffer, offset);

		offset = DataEncoder.EncodeEntityDict<Building>(researchingTechDict, buffer, offset);
		offset = DataEncoder.Encode(researchedTechHash, buffer, offset);

		offset = DataEncoder.Encode(researchRepeatedCountDict, buffer, offset);

		offset = DataEncoder.EncodeExtList<UserCommand>(userCommands, buffer, offset);
		offset = DataEncoder.EncodeList<Notification>(zzz_notifications, buffer, offset);

		// The explicit cast sends this value to the byte overload, so it takes up one byte. In
		// C#'s default unchecked context the cast keeps only the low eight bits of the value.
		offset = DataEncoder.Encode((byte)inGameEntityInfoMode, buffer, offset);

		// The tutorial manager writes its own fields inline at the current offset and returns the
		// next one, using the same convention as this method. tutorialManager must not be null
		// here, or this call throws a NullReferenceException and nothing after it is written.
		offset = tutorialManager.Serialise(buffer, offset);
		offset = DataEncoder.Encode(colourId, buffer, offset);

		// EncodeObj hands the whole nested object to the encoder in one call. Its fields therefore
		// sit between colourId and the cash data, in whatever order that object's encoding uses.
		offset = DataEncoder.EncodeObj(gameCompleteData, buffer, offset);
		offset = DataEncoder.EncodeObj(cashMoneyData, buffer, offset);
		offset = DataEncoder.EncodeObj(traderData, buffer, offset);
		offset = DataEncoder.EncodeList<PlayerRelationship>(relationships, buffer, offset);
		offset = DataEncoder.Encode(isAtWar, buffer, offset);

		// AI
		offset = DataEncoder.EncodeObj(ai, buffer, offset);
		offset = DataEncoder.Encode(customLogs, buffer, offset);

		offset = DataEncoder.Encode(energyMultiplier, buffer, offset);
		offset = DataEncoder.Encode(nextEnergyTimestamp, buffer, offset);

		offset = DataEncoder.Encode(minFogOfWarX, buffer, offset);
		offset = DataEncoder.Encode(maxFogOfWarX, buffer, offset);
		offset = DataEncoder.Encode(minFogOfWarY, buffer, offset);
		offset = DataEncoder.Encode(maxFogOfWarY, buffer, offset);

		offset = DataEncoder.Encode(availableTreeCount, buffer, offset);
		offset = DataEncoder.Encode(availableGrownTreeCount, buffer, offset);
		offset = DataEncoder.Encode(treesPlantedCount, buffer, offset);

		offset = DataEncoder.Encode(availableNaturalResourceCount, buffer, offset);
		// The explicit type argument picks the generic overload for this element type. Removing it
		// could let overload resolution choose a different Encode, which would change the bytes.
		offset = DataEncoder.Encode<NaturalResourceGroup>(availableNaturalResourceGroupDict, buffer, offset);

		offset = DataEncoder.Encode(visibleNaturalResourceCount, buffer, offset);
		offset = DataEncoder.Encode(visibleNaturalResourceGroupIdDict, buffer, offset);
		offset = DataEncoder.Encode(visibleMountainNaturalResourceMineUIdDict, buffer, offset);

		offset = DataEncoder.Encode(availableNaturalResourceGroupBuildingUIdsDict, buffer, offset);
		offset = DataEncoder.Encode(availableNaturalResourceGroupIdsHashDict, buffer, offset);
		offset = DataEncoder.EncodeEntities<MountainNaturalResourceMine>(availableMountainNaturalResourceMinesDict, buffer, offset);

		offset = DataEncoder.Encode(zzz_currentAge, buffer, offset);
		offset = DataEncoder.Encode(residenceSatisfactionAgeCountDict, buffer, offset);

		offset = DataEncoder.Encode(militarySize, buffer, offset);
		
		offset = DataEncoder.Encode(zzz_spendableEnergy, buffer, offset);
		offset = DataEncoder.Encode(zzz_maxSpendableEnergy, buffer, offset);
		offset = DataEncoder.Encode(lastSpendableEnergyGain, buffer, offset);
		offset = DataEncoder.Encode(lastSpendableEnergyPotentialGain, buffer, offset);

		offset = DataEncoder.Encode(scoutCount, buffer, offset);

		offset = DataEncoder.EncodeObj(religousPointsData, buffer, offset);
		offset = DataEncoder.EncodeObj(technologyPointsData, buffer, offset);

		offset = DataEncoder.Encode<FloorIntVector2>(forestryLayersCoordsHash, buffer, offset);

		offset = DataEncoder.Encode(adviceTypeQueue, buffer, offset);
		offset = DataEncoder.Encode(completedAdviceHash, buffer, offset);
		offset = DataEncoder.EncodeList<PlayerAdviceItem>(currentAdviceItems, buffer, offset);

		offset = DataEncoder.Encode(buildingCountLimitDict, buffer, offset);
		
		offset = DataEncoder.Encode(availableFertileLayersCount, buffer, offset);

		offset = DataEncoder.Encode(discoveredLandMasses, buffer, offset);

		offset = DataEncoder.Encode(colonyName, buffer, offset);

		offset = DataEncoder.EncodeList<FloorIntVector2>(ccOwnedTileCoords, buffer, offset);

		offset = DataEncoder.Encode<BuildingItemArrivalRecord>(recentBuildingItemArrivalRecords, buffer, offset);
		offset = DataEncoder.Encode(recentProductionItemArrivalInTimeCount, buffer, offset);
		offset = DataEncoder.Encode(globalProductionItemJourneyTimeFactor, buffer, offset);

		offset = DataEncoder.Encode(globalProductivityHistory, buffer, offset);
		offset = DataEncoder.Encode(globalResourceProductionRateHistory, buffer, offset);

		offset = DataEncoder.Encode(lastGlobalProductivityCheckTick, buffer, offset);
		offset = DataEncoder.Encode(globalProductivity, buffer, offset);
		offset = DataEncoder.Encode(wholeGameGlobalProductivityValue, buffer, offset);
		offset = DataEncoder.Encode(wholeGameGlobalProductivityCount, buffer, offset);
		offset = DataEncoder.Encode(globalResourceProductionRate, buffer, offset);

		offset = DataEncoder.Encode(highestGlobalResourceProductionRate, buffer, offset);

		offset = DataEncoder.Encode(blockedRoadsCount, buffer, offset);
		offset = DataEncoder.Encode(maxBlockedRoadsCount, buffer, offset);

		offset = DataEncoder.Encode(blockedRoadsUnitUIdsHash, buffer, offset);

		offset = DataEncoder.Encode(totalItemsProduced, buffer, offset);

		offset = DataEncoder.EncodeEntities<Building>(prioritisedBuildingDict, buffer, offset);
		
		RecordSerialiseTimestamp("PLAYER 15", ref lastTimestamp, offset);
		//PLAYER 16
		
		offset = DataEncoder.Encode(gameplayState, buffer, offset);

		// Again the element type is named explicitly to select the generic overload.
		offset = DataEncoder.Encode<FloorIntVector2>(availableMilitaryCoordHash, buffer, offset);
		offset = DataEncoder.EncodeEntities<WaterContent>(availableFish, buffer, offset);
		offset = DataEncoder.Encode(lastSelectedBuildingAgeDict, buffer, offset);

		offset = DataEncoder.Encode(currentTransportConnectionUId, buffer, offset);
		offset = DataEncoder.EncodeExtList<TransportConnection>(transportConnections, buffer, offset);

		offset = DataEncoder.Encode(hasFreeRoadPostPlacement, buffer, offset);

		offset = DataEncoder.EncodeList<TrainSignalBlock>(trainSignals, buffer, offset);
		offset = DataEncoder.Encode(currentTrainSignalUId, buffer, offset);
		
		// Closes the short group that starts with gameplayState. lastTimestamp arrives here as
		// whatever the PLAYER 15 call left it.
		RecordSerialiseTimestamp("PLAYER 16", ref lastTimestamp, offset);

		offset = DataEncoder.EncodeObj(ai2, buffer, offset);
		offset = DataEncoder.Encode(hasManuallyDestroyedItem, buffer, offset);
		offset = DataEncoder.Encode(hasProducedEnergyL1AtHouseYet, buffer, offset);
		// Like every field in this sequence, these values are written in place. Moving one changes
		// the positions of all the later fields.
		offset = DataEncoder.Encode(verificationNum, buffer, offset);
		offset = DataEncoder.Encode(victoryTick, buffer, offset);
		offset = DataEncoder.Encode(vCount, buffer, offset);
		
		// The dictionary's value type is given explicitly, so the generic overload for CameraView
		// values does the encoding.
		offset = DataEncoder.Encode<CameraView>(jumpLocationCameraViewDict, buffer, offset);
		offset = DataEncoder.Encode(buildingAvailabilityHash, buffer, offset);
		offset = DataEncoder.Encode(proximityBoostMultipler, buffer, offset);
		offset = DataEncoder.Encode(floraGrowthMultiplier, buffer, offset);
		offset = DataEncoder.Encode(constructionSpeedMultiplier, buffer, offset);
		offset = DataEncoder.Encode(arrowDamageMultiplier, buffer, offset);
		offset = DataEncoder.Encode(cannonballDamageMultiplier, buffer, offset);
		offset = DataEncoder.Encode(armourDamageReductionMultiplier, buffer, offset);
		offset = DataEncoder.Encode(repairHitPointMultiplier, buffer, offset);
		offset = DataEncoder.Encode(miningSpeedMultiplier, buffer, offset);
		offset = DataEncoder.Encode(researchSpeedMultiplier, buffer, offset);
		offset = DataEncoder.Encode(vehicleSpeedMultiplier, buffer, offset);
		offset = DataEncoder.Encode(buildingProductionSpeedMultiplierDict, buffer, offset);

		offset = DataEncoder.Encode<PlayerFixedOverlayCoordEntry>(fixedOverlayCoordDict, buffer, offset);
		offset = DataEncoder.Encode(currentFixedOverlayCoordEntryDisplayType, buffer, offset);
		offset = DataEncoder.Encode(currentFixedOverlayCoordEntryColourType, buffer, offset);

		offset = DataEncoder.EncodeList<PlayerResearchStatsEntry>(researchStatEntries, buffer, offset);

		// The vanquisher is stored as that player's gameId rather than as an object. This branch
		// keeps a null reference from being dereferenced.
		if (vanquisherPlayer != null) {
			offset = DataEncoder.Encode(vanquisherPlayer.gameId, buffer, offset);
		} else {
			// When there is no vanquisher, the byte 0xFF takes the place of a gameId. That value
			// works as the "none" marker, so a decoder can tell the two cases apart only if no
			// real player's encoded gameId reads as that same value.
			offset = DataEncoder.Encode((byte)0xFF, buffer, offset);
		}

		offset = DataEncoder.Encode(bannedMilitaryCoordBuildingUIdDict, buffer, offset);

		offset = DataEncoder.Encode(didConcede, buffer, offset);

		offset = DataEncoder.Encode(landRouteSpeedBoost, buffer, offset);
		offset = DataEncoder.Encode(boatSpeedBoost, buffer, offset);

		offset = DataEncoder.Encode(visibleWaterContentUIdDict, buffer, offset);
		offset = DataEncoder.Encode(visibleWaterContentGroupIdDict, buffer, offset);

		offset = DataEncoder.EncodeObj(victoryPointData, buffer, offset);

		// This marker closes the span from ai2 through victoryPointData. The debug entries and the
		// dictionaries after it fall outside every labelled group.
		RecordSerialiseTimestamp("PLAYER 17", ref lastTimestamp, offset);
		
		// Runs just before debugFloorTileLayerEntries is encoded, so whatever it prepares is in
		// place for that call. Serialising therefore changes that field as a side effect, and it
		// is not a read-only operation.
		PopulateDebugFloorTileLayerEntries();
		offset = DataEncoder.EncodeList<PlayerDebugFloorTileLayerEntry>(debugFloorTileLayerEntries, buffer, offset);

		offset = DataEncoder.Encode(tradeTerminalItemSuppliedDict, buffer, offset);

		offset = DataEncoder.Encode(floraAvailableCountDict, buffer, offset);

		// Subtracting the offset passed in from this returned value gives the number of bytes this
		// player took up in the buffer.
		return offset;
	}
	#endregion
}
