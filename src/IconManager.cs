/*
 * Keeps a scene-wide registry that maps game identifiers and categories to icon sprites. Awake
 * publishes the component through the static instance. It then turns each inspector-assigned
 * sprite list into a dictionary: the key is an integer parsed from a fixed position in the
 * sprite's name and cast to the matching ID or category enum. Buildings get a two-level table
 * keyed first by building ID and then by age. Callers fetch icons through the GetSpriteIcon
 * overloads; some fall back to a placeholder sprite and log, others index directly and throw on a
 * missing key. Several categories also accept icons at runtime through AddSpriteIcon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IconManager : BaseMonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed.
    /// </summary>
    public static IconManager instance;

    /// <summary>
    /// Placeholder returned by the lenient getters when no icon matches the key; victory conditions
    /// use defaultVictoryConditionSpr instead.
    /// </summary>
    public Sprite defaultMissingSpr;

    [Header("General Sprites")]
    public Sprite generalBuildingSpr;
    public Sprite generalConstructionSpr;
    public Sprite generalUpgradeSpr;
    public Sprite generalBoatSpr;
    public Sprite generalTerritorySpr;
    public Sprite generalTradeSpr;
    public Sprite generalTraderSpr;
    public Sprite generalTechSpr;

    [Header("Item Rate Backgrounds")]
    public Sprite iconDefaultRateBackgroundSpr;
    public Sprite iconNoRateBackgroundSpr;

    [Header("Icon Backgrounds")]
    public Sprite iconItemBackgroundSpr;
    public Sprite iconItemCategoryBackgroundSpr;
    public Sprite iconItemNaturalResourceBackgroundSpr;
    public Sprite iconItemAnimalBackgroundSpr;
    public Sprite iconItemMiscBackgroundSpr;

    [Header("Worker Unit Sprites")]
    public Sprite workerUnitStateUnknownSpr;
    public Sprite workerUnitStateIdleSpr;
    public Sprite workerUnitStateDefaultSpr;
    public Sprite workerUnitStateWorkingSpr;
    public Sprite workerUnitStateGoingSpr;
    public Sprite workerUnitStateComingSpr;

    [Header("Boat Icons")]
    public List<Sprite> boatSpriteIconsTextures;
    [Header("Structure Icons")]
    public List<Sprite> structureSpriteIconsTextures;
    [Header("Train Icons")]
    public List<Sprite> trainSpriteIconsTextures;
    /// <summary>
    /// Building sprite names use their own layout, read from the end of the name rather than after
    /// a prefix; see the building loop in Awake.
    /// </summary>
    [Header("Building Sprite Icons")]
    public List<Sprite> buildingSpriteIconsTextures;
    [Header("Flora Icons")]
    public List<Sprite> floraSpriteIconsTextures;
    [Header("Flag Icons")]
    public List<Sprite> flagSpriteIconsTextures;
    [Header("Track Icons")]
    public List<Sprite> trackSpriteIconsTextures;
    [Header("Land Route Icons")]
    public List<Sprite> landRouteSpriteIconsTextures;
    [Header("Item Sprite Icons")]
    public List<Sprite> itemSpriteIconsTextures;
    [Header("Item Category Sprite Icons")]
    public List<Sprite> itemCategorySpriteIconsTextures;
    /// <summary>
    /// Names in this list carry a 22-character prefix before the number, not five.
    /// </summary>
    [Header("Global Storage Category Sprite Icons")]
    public List<Sprite> globalStorageCategorySpriteIconsTextures;
    [Header("Natural Resources Sprite Icons")]
    public List<Sprite> naturalResourceSpriteIconsTextures;
    [Header("Animals Sprite Icons")]
    public List<Sprite> animalSpriteIconsTextures;
    [Header("Water Content Sprite Icons")]
    public List<Sprite> waterContentSpriteIconsTextures;
    [Header("Miscellaneous Sprite Icons")]
    public List<Sprite> miscellaneousCategorySpriteIconsTextures;
    /// <summary>
    /// Names in this list carry a 14-character prefix before the number.
    /// </summary>
    [Header("Build Category Sprite Icons")]
    public List<Sprite> buildCategorySpriteIconsTextures;
    [Header("Item Demand Source Sprite Types Icons")]
    public List<Sprite> itemDemandSourceTypeSpriteIconsTextures;
    [Header("Tech Icons")]
    public List<Sprite> techSpriteIconsTextures;
    [Header("Miscellaneous Sprite Icons")]
    public List<Sprite> traderReputationSpriteIconsTextures;
    [Header("Sculpt Sprite Icons")]
    public List<Sprite> sculptModeSpriteIconsTextures;
    [Header("Road Bridge Icons")]
    public List<Sprite> roadBridgeSpriteIconsTextures;
    [Header("Tunnel Icons")]
    public List<Sprite> tunnelSpriteIconsTextures;
    [Header("Victory Condition Icons")]
    public List<Sprite> victoryConditionSpriteIconsTextures;
    /// <summary>
    /// Returned by the victory-condition getter when no icon matches, in place of
    /// defaultMissingSpr.
    /// </summary>
    public Sprite defaultVictoryConditionSpr;
    [Header("Group Preset Icons")]
    public List<Sprite> groupPresetSpriteIconsTextures;
    [Header("Achieved Ach Icons")]
    public List<Sprite> unachievedAchievementSpriteIconsTextures;
    [Header("Achieved Ach Icons")]
    public List<Sprite> achievedAchievementSpriteIconsTextures;

    #region Boats
    /// <summary>
    /// Filled from boatSpriteIconsTextures in Awake and extendable through AddSpriteIcon; each
    /// dictionary below is paired the same way with the list of its subject.
    /// </summary>
    private Dictionary<BoatID, Sprite> boatSpriteIconsDict = new Dictionary<BoatID, Sprite>(new BoatIDComparer());
    #endregion

    #region Structures
    private Dictionary<StructureID, Sprite> structureSpriteIconsDict = new Dictionary<StructureID, Sprite>(StructureIDComparer.instance);
    #endregion

    #region Trains
    private Dictionary<TrainID, Sprite> trainSpriteIconsDict = new Dictionary<TrainID, Sprite>(new TrainIDComparer());
    #endregion

    #region Buildings
    /// <summary>
    /// The outer key is the building type and the inner key is the age, so one building can show a
    /// different icon at each age. Inner tables are created the first time a building ID is seen,
    /// either in Awake or in AddSpriteIcon.
    /// </summary>
    private Dictionary<BuildingID, Dictionary<Age, Sprite>> buildingSpriteIconsDict = new Dictionary<BuildingID, Dictionary<Age, Sprite>>(BuildingIDComparer.instance);
    #endregion

    #region Floras
    private Dictionary<FloraID, Sprite> floraSpriteIconsDict = new Dictionary<FloraID, Sprite>(new FloraIDComparer());
    #endregion

    #region Flags
    private Dictionary<FlagID, Sprite> flagSpriteIconsDict = new Dictionary<FlagID, Sprite>(FlagIDComparer.instance);
    #endregion

    #region Tracks
    private Dictionary<TrackID, Sprite> trackSpriteIconsDict = new Dictionary<TrackID, Sprite>(new TrackIDComparer());
    #endregion

    #region LandRoutes
    private Dictionary<LandRouteID, Sprite> landRouteSpriteIconsDict = new Dictionary<LandRouteID, Sprite>(new LandRouteIDComparer());
    #endregion

    #region Items
    private Dictionary<ItemID, Sprite> itemSpriteIconsDict = new Dictionary<ItemID, Sprite>(new ItemIDComparer());
    #endregion

    #region Item Categories
    private Dictionary<Item.Category, Sprite> itemCategorySpriteIconsDict = new Dictionary<Item.Category, Sprite>(new ItemCategoryComparer());
    #endregion

    #region GlobalStorage Categories
    private Dictionary<GlobalStorageCategoryIconUI.Category, Sprite> globalStorageCategorySpriteIconsDict = new Dictionary<GlobalStorageCategoryIconUI.Category, Sprite>(GlobalStorageCategoryIconUICategoryComparer.instance);
    #endregion

    #region NaturalResources
    private Dictionary<NaturalResourceID, Sprite> naturalResourceSpriteIconsDict = new Dictionary<NaturalResourceID, Sprite>(new NaturalResourceIDComparer());
    #endregion

    #region Animals
    private Dictionary<AnimalID, Sprite> animalSpriteIconsDict = new Dictionary<AnimalID, Sprite>(AnimalIDComparer.instance);
    #endregion

    #region Water Content
    private Dictionary<WaterContentID, Sprite> waterContentSpriteIconsDict = new Dictionary<WaterContentID, Sprite>(WaterContentIDComparer.instance);
    #endregion

    #region Miscellaneous Content
    private Dictionary<Game.MiscellaneousCategory, Sprite> miscellaneousCategorySpriteIconsDict = new Dictionary<Game.MiscellaneousCategory, Sprite>(new MiscellaneousCategoryComparer());
    #endregion

    #region Construction Panel Build Category Content
    private Dictionary<ConstructionPanelUI.BuildCategory, Sprite> buildCategorySpriteIconsDict = new Dictionary<ConstructionPanelUI.BuildCategory, Sprite>(BuildCategoryComparer.instance);
    #endregion

    #region Item Demand Source Type Icons
    private Dictionary<ItemDemandBase.SourceType, Sprite> itemDemandSourceTypeSpriteIconsDict = new Dictionary<ItemDemandBase.SourceType, Sprite>(new ItemDemandBaseSourceTypeComparer());
    #endregion

    #region Techs
    private Dictionary<TechID, Sprite> techSpriteIconsDict = new Dictionary<TechID, Sprite>(TechIDComparer.instance);
    #endregion

    #region Trader Reputation Content
    private Dictionary<TraderReputation, Sprite> traderReputationSpriteIconsDict = new Dictionary<TraderReputation, Sprite>(TraderReputationComparer.instance);
    #endregion

    #region Sculpt Content
    /// <summary>
    /// This is the only table built with the default equality comparer for its key type rather than
    /// an explicit comparer.
    /// </summary>
    private Dictionary<InputSculptState.SculptMode, Sprite> sculptModeSpriteIconsDict = new Dictionary<InputSculptState.SculptMode, Sprite>();
    #endregion

    #region RoadBridge Content
    private Dictionary<RoadBridgeID, Sprite> roadBridgeSpriteIconsDict = new Dictionary<RoadBridgeID, Sprite>(RoadBridgeIDComparer.instance);
    #endregion

    #region Tunnel Content
    private Dictionary<TunnelID, Sprite> tunnelSpriteIconsDict = new Dictionary<TunnelID, Sprite>(TunnelIDComparer.instance);
    #endregion

    #region Victory Condition
    private Dictionary<ScenarioVictoryID, Sprite> victoryConditionSpriteIconsDict = new Dictionary<ScenarioVictoryID, Sprite>(ScenarioVictoryIDComparer.instance);
    #endregion

    #region Group Preset
    private Dictionary<ItemGroupPreset.Type, Sprite> groupPresetSpriteIconsDict = new Dictionary<ItemGroupPreset.Type, Sprite>(ItemGroupPresetTypeComparer.instance);
    #endregion

    #region Unachieved Achievement Collective
    /// <summary>
    /// Achievements use two tables with the same key type, so one AchievementID can map to
    /// different sprites for the unearned and earned states.
    /// </summary>
    private Dictionary<AchievementID, Sprite> unachievedAchievementSpriteIconsDict = new Dictionary<AchievementID, Sprite>(AchievementIDComparer.instance);
    #endregion

    #region Achieved Achievement Collective
    private Dictionary<AchievementID, Sprite> achievedAchievementSpriteIconsDict = new Dictionary<AchievementID, Sprite>(AchievementIDComparer.instance);
    #endregion

    private void Awake()
    {
        // Assigned before any parsing, so the reference exists even when a later loop throws and
        // leaves some tables empty.
        instance = this;

        int startIndex;

        // Every loop in Awake has the same shape. Count is read once, and the post-decrement test
        // runs the body for indexes Count-1 down to 0, so an empty list adds nothing.
        startIndex = boatSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = boatSpriteIconsTextures[startIndex].name;
            // Example: a seven-character name whose last two characters are "12" gives
            // Substring(5, 2) = "12", so the sprite is stored under (BoatID)12.
            boatSpriteIconsDict.Add((BoatID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), boatSpriteIconsTextures[startIndex]);
        }

        startIndex = structureSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = structureSpriteIconsTextures[startIndex].name;
            structureSpriteIconsDict.Add((StructureID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), structureSpriteIconsTextures[startIndex]);
        }

        startIndex = trainSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = trainSpriteIconsTextures[startIndex].name;
            trainSpriteIconsDict.Add((TrainID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), trainSpriteIconsTextures[startIndex]);
        }

        startIndex = buildingSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = buildingSpriteIconsTextures[startIndex].name;

            // The last character is the age digit, shifted down by one. A name ending in '3' gives
            // (Age)2, and one ending in '1' gives (Age)0. A non-digit there makes int.Parse throw.
            Age age = (Age)(int.Parse(spriteName.Substring(spriteName.Length - 1)) - 1);
            int increment = 0;
            // A 15-character name is read as having a three-digit ID. Every other length is read
            // as a two-digit ID, counted back from the end.
            if (spriteName.Length == 15)
            {
                increment = 1;
            }
            // The ID sits just before two characters that are skipped and the final age digit. For
            // a 14-character name this reads indexes 9 and 10, and for a 15-character name indexes
            // 9 to 11. Example: a 15-character name with "105" at index 9 that ends in '2' is
            // stored as BuildingID 105 at (Age)1.
            BuildingID buildingID = (BuildingID)int.Parse(spriteName.Substring(spriteName.Length - (5 + increment), 2 + increment));

            if (!buildingSpriteIconsDict.TryGetValue(buildingID, out Dictionary<Age, Sprite> agesToSpriteDict))
            {
                agesToSpriteDict = new Dictionary<Age, Sprite>(AgeComparer.instance);
                buildingSpriteIconsDict[buildingID] = agesToSpriteDict;
            }

            // Here the indexer is used, not Add, so a repeated building-and-age pair does not
            // throw. Because the loop runs backwards, the sprite with the lower list index is
            // written last and wins.
            agesToSpriteDict[age] = buildingSpriteIconsTextures[startIndex];
        }

        startIndex = floraSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = floraSpriteIconsTextures[startIndex].name;
            floraSpriteIconsDict.Add((FloraID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), floraSpriteIconsTextures[startIndex]);
        }

        startIndex = flagSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = flagSpriteIconsTextures[startIndex].name;
            flagSpriteIconsDict.Add((FlagID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), flagSpriteIconsTextures[startIndex]);
        }

        startIndex = trackSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = trackSpriteIconsTextures[startIndex].name;
            trackSpriteIconsDict.Add((TrackID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), trackSpriteIconsTextures[startIndex]);
        }

        startIndex = landRouteSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = landRouteSpriteIconsTextures[startIndex].name;
            landRouteSpriteIconsDict.Add((LandRouteID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), landRouteSpriteIconsTextures[startIndex]);
        }

        startIndex = itemSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = itemSpriteIconsTextures[startIndex].name;
            itemSpriteIconsDict.Add((ItemID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), itemSpriteIconsTextures[startIndex]);
        }

        startIndex = globalStorageCategorySpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = globalStorageCategorySpriteIconsTextures[startIndex].name;
            // Skips 22 characters instead of five. Example: in a 23-character name, only the last
            // character is parsed as the category.
            globalStorageCategorySpriteIconsDict.Add((GlobalStorageCategoryIconUI.Category)int.Parse(spriteName.Substring(22, spriteName.Length - 22)), globalStorageCategorySpriteIconsTextures[startIndex]);
        }

        startIndex = itemCategorySpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = itemCategorySpriteIconsTextures[startIndex].name;
            itemCategorySpriteIconsDict.Add((Item.Category)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), itemCategorySpriteIconsTextures[startIndex]);
        }

        startIndex = naturalResourceSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = naturalResourceSpriteIconsTextures[startIndex].name;
            naturalResourceSpriteIconsDict.Add((NaturalResourceID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), naturalResourceSpriteIconsTextures[startIndex]);
        }

        startIndex = animalSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = animalSpriteIconsTextures[startIndex].name;
            animalSpriteIconsDict.Add((AnimalID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), animalSpriteIconsTextures[startIndex]);
        }

        startIndex = waterContentSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = waterContentSpriteIconsTextures[startIndex].name;
            waterContentSpriteIconsDict.Add((WaterContentID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), waterContentSpriteIconsTextures[startIndex]);
        }

        startIndex = miscellaneousCategorySpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = miscellaneousCategorySpriteIconsTextures[startIndex].name;
            miscellaneousCategorySpriteIconsDict.Add((Game.MiscellaneousCategory)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), miscellaneousCategorySpriteIconsTextures[startIndex]);
        }

        startIndex = buildCategorySpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = buildCategorySpriteIconsTextures[startIndex].name;
            // Skips 14 characters instead of five; the rest of the name must be the category
            // number.
            buildCategorySpriteIconsDict.Add((ConstructionPanelUI.BuildCategory)int.Parse(spriteName.Substring(14, spriteName.Length - 14)), buildCategorySpriteIconsTextures[startIndex]);
        }

        startIndex = itemDemandSourceTypeSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = itemDemandSourceTypeSpriteIconsTextures[startIndex].name;
            itemDemandSourceTypeSpriteIconsDict.Add((ItemDemandBase.SourceType)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), itemDemandSourceTypeSpriteIconsTextures[startIndex]);
        }

        startIndex = techSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = techSpriteIconsTextures[startIndex].name;
            techSpriteIconsDict.Add((TechID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), techSpriteIconsTextures[startIndex]);
        }

        startIndex = traderReputationSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = traderReputationSpriteIconsTextures[startIndex].name;
            traderReputationSpriteIconsDict.Add((TraderReputation)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), traderReputationSpriteIconsTextures[startIndex]);
        }

        startIndex = sculptModeSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = sculptModeSpriteIconsTextures[startIndex].name;
            sculptModeSpriteIconsDict.Add((InputSculptState.SculptMode)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), sculptModeSpriteIconsTextures[startIndex]);
        }

        startIndex = roadBridgeSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = roadBridgeSpriteIconsTextures[startIndex].name;
            roadBridgeSpriteIconsDict.Add((RoadBridgeID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), roadBridgeSpriteIconsTextures[startIndex]);
        }

        startIndex = tunnelSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = tunnelSpriteIconsTextures[startIndex].name;
            tunnelSpriteIconsDict.Add((TunnelID)int.Parse(spriteName.Substring(5, spriteName.Length - 5)), tunnelSpriteIconsTextures[startIndex]);
        }

        startIndex = victoryConditionSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = victoryConditionSpriteIconsTextures[startIndex].name;
            // Same five-character layout as the other lists; a repeated ID throws from Add and
            // stops the achievement loops that follow.
            ScenarioVictoryID scenarioVictoryID = (ScenarioVictoryID)int.Parse(spriteName.Substring(5, spriteName.Length - 5));
            victoryConditionSpriteIconsDict.Add(scenarioVictoryID, victoryConditionSpriteIconsTextures[startIndex]);
        }

        startIndex = groupPresetSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = groupPresetSpriteIconsTextures[startIndex].name;
            ItemGroupPreset.Type type = (ItemGroupPreset.Type)int.Parse(spriteName.Substring(5, spriteName.Length - 5));
            groupPresetSpriteIconsDict.Add(type, groupPresetSpriteIconsTextures[startIndex]);
        }

        startIndex = unachievedAchievementSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = unachievedAchievementSpriteIconsTextures[startIndex].name;
            AchievementID achievementID = (AchievementID)int.Parse(spriteName.Substring(5, spriteName.Length - 5));
            unachievedAchievementSpriteIconsDict.Add(achievementID, unachievedAchievementSpriteIconsTextures[startIndex]);
        }

        startIndex = achievedAchievementSpriteIconsTextures.Count;
        while (startIndex-- > 0)
        {
            string spriteName = achievedAchievementSpriteIconsTextures[startIndex].name;
            AchievementID achievementID = (AchievementID)int.Parse(spriteName.Substring(5, spriteName.Length - 5));
            achievedAchievementSpriteIconsDict.Add(achievementID, achievedAchievementSpriteIconsTextures[startIndex]);
        }
    }

    /// <summary>
    /// Clears the static reference so callers do not keep using a destroyed registry. It is
    /// cleared only when this instance is the one stored.
    /// </summary>
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Fetch the icon representing the Entity.
    /// </summary>
    public Sprite GetSpriteIcon(Entity entity)
    {
        // Dispatches on entity.type and casts with as, so it relies on type agreeing with the
        // runtime class. If they disagree the cast yields null and reading typeId throws
        // NullReferenceException.
        switch (entity.type)
        {
            case EntityInfo.Type.BOAT:
                return GetSpriteIcon((entity as Boat).typeId);
            case EntityInfo.Type.BUILDING:
                // Buildings are the only entities whose icon also depends on state, namely their
                // current age.
                return GetSpriteIcon((entity as Building).typeId, (entity as Building).age);
            case EntityInfo.Type.FLAG:
                return GetSpriteIcon((entity as Flag).typeId);
            case EntityInfo.Type.FLORA:
                return GetSpriteIcon((entity as Flora).typeId);
            case EntityInfo.Type.TRACK:
                return GetSpriteIcon((entity as Track).typeId);
            case EntityInfo.Type.RESOURCE:
                // RESOURCE entities are read as Item and resolved through the item table.
                return GetSpriteIcon((entity as Item).typeId);
            case EntityInfo.Type.TRAIN:
                return GetSpriteIcon((entity as Train).typeId);
            case EntityInfo.Type.STRUCTURE:
                return GetSpriteIcon((entity as Structure).typeId);
            case EntityInfo.Type.WATER_CONTENT:
                return GetSpriteIcon((entity as WaterContent).typeId);
        }
        // Entity types without a case get null here, not defaultMissingSpr, so callers must handle
        // a null sprite.
        return null;
    }

    #region Boats
    /// <summary>
    /// Uses the indexer, so unlike the loading in Awake it replaces an existing icon for the same
    /// ID instead of throwing. Every single-level AddSpriteIcon overload below behaves the same
    /// way.
    /// </summary>
    public void AddSpriteIcon(BoatID boatTypeId, Sprite sprite)
    {
        boatSpriteIconsDict[boatTypeId] = sprite;
    }

    /// <summary>
    /// Lenient lookup: a missing ID is logged and answered with defaultMissingSpr. The other
    /// TryGetValue getters follow this pattern.
    /// </summary>
    public Sprite GetSpriteIcon(BoatID boatTypeId)
    {
        if (boatSpriteIconsDict.TryGetValue(boatTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for BoatID:{0}", boatTypeId));
        return defaultMissingSpr;
    }
    #endregion

    #region Structures
    /// <summary>
    /// Strict lookup with no fallback: an ID absent from the table throws KeyNotFoundException.
    /// There is no AddSpriteIcon for structures, so only names loaded in Awake can succeed.
    /// </summary>
    public Sprite GetSpriteIcon(StructureID structureTypeId)
    {
        return structureSpriteIconsDict[structureTypeId];
    }
    #endregion

    #region Trains
    public Sprite GetSpriteIcon(TrainID trainTypeId)
    {
        // Strict like the structure lookup; only trains loaded in Awake can be found, and any
        // other ID throws KeyNotFoundException.
        return trainSpriteIconsDict[trainTypeId];
    }
    #endregion

    #region Buildings
    /// <summary>
    /// Creates the inner age table on first use for this building, then sets or replaces the sprite
    /// for that one age only.
    /// </summary>
    public void AddSpriteIcon(BuildingID buildingTypeId, Age buildingAge, Sprite sprite)
    {
        if (!buildingSpriteIconsDict.TryGetValue(buildingTypeId, out Dictionary<Age, Sprite> spriteIconDict))
        {
            spriteIconDict = new Dictionary<Age, Sprite>(AgeComparer.instance);
            buildingSpriteIconsDict[buildingTypeId] = spriteIconDict;
        }
        spriteIconDict[buildingAge] = sprite;
    }

    public Sprite GetSpriteIcon(BuildingID buildingTypeId)
    {
        // Always asks for Age.LEVEL_1, so a building that has icons only for later ages gets
        // defaultMissingSpr here.
        return GetSpriteIcon(buildingTypeId, Age.LEVEL_1);
    }

    public Sprite GetSpriteIcon(BuildingID buildingTypeId, Age age)
    {
        // Checks the building first and then the age. The same message is logged in both cases, so
        // the log alone does not show which key was missing.
        if (!buildingSpriteIconsDict.ContainsKey(buildingTypeId))
        {
            Debug.Log(ReusableData.FormatString("No sprite icon found for BuildingID:{0}, Age:{1}", buildingTypeId, age));
            return defaultMissingSpr;
        }
        if (!buildingSpriteIconsDict[buildingTypeId].ContainsKey(age))
        {
            Debug.Log(ReusableData.FormatString("No sprite icon found for BuildingID:{0}, Age:{1}", buildingTypeId, age));
            return defaultMissingSpr;
        }
        // Both keys were confirmed above, so this double index does not throw.
        return buildingSpriteIconsDict[buildingTypeId][age];
    }
    #endregion

    #region Flags
    public Sprite GetSpriteIcon(FlagID flagTypeId)
    {
        // Strict lookup; a flag ID not loaded in Awake throws KeyNotFoundException.
        return flagSpriteIconsDict[flagTypeId];
    }
    #endregion

    #region Floras
    public Sprite GetSpriteIcon(FloraID floraTypeId)
    {
        // Reached from GetSpriteIcon(Entity) for FLORA entities as well as directly; a miss yields
        // defaultMissingSpr.
        if (floraSpriteIconsDict.TryGetValue(floraTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for FloraID:{0}", floraTypeId));
        return defaultMissingSpr;
    }

    public void AddSpriteIcon(FloraID floraTypeId, Sprite sprite)
    {
        floraSpriteIconsDict[floraTypeId] = sprite;
    }
    #endregion

    #region Tracks
    public Sprite GetSpriteIcon(TrackID trackTypeId)
    {
        // Strict lookup; a track ID not loaded in Awake throws KeyNotFoundException.
        return trackSpriteIconsDict[trackTypeId];
    }
    #endregion

    #region LandRoutes
    public void AddSpriteIcon(LandRouteID landRouteTypeId, Sprite sprite)
    {
        landRouteSpriteIconsDict[landRouteTypeId] = sprite;
    }

    /// <summary>
    /// Lenient lookup; icons registered through AddSpriteIcon after Awake are found here too.
    /// </summary>
    public Sprite GetSpriteIcon(LandRouteID landRouteTypeId)
    {
        if (landRouteSpriteIconsDict.TryGetValue(landRouteTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for LandRouteID:{0}", landRouteTypeId));
        return defaultMissingSpr;
    }
    #endregion

    #region RoadBridge
    public void AddSpriteIcon(RoadBridgeID roadBridgeTypeId, Sprite sprite)
    {
        roadBridgeSpriteIconsDict[roadBridgeTypeId] = sprite;
    }

    /// <summary>
    /// Lenient lookup; a bridge ID with no icon logs and returns defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(RoadBridgeID roadBridgeTypeId)
    {
        if (roadBridgeSpriteIconsDict.TryGetValue(roadBridgeTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for RoadBridgeID:{0}", roadBridgeTypeId));
        return defaultMissingSpr;
    }
    #endregion

    #region Tunnel
    public void AddSpriteIcon(TunnelID tunnelID, Sprite sprite)
    {
        tunnelSpriteIconsDict[tunnelID] = sprite;
    }

    /// <summary>
    /// Lenient lookup; a tunnel ID with no icon logs and returns defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(TunnelID tunnelID)
    {
        if (tunnelSpriteIconsDict.TryGetValue(tunnelID, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for TunnelID:{0}", tunnelID));
        return defaultMissingSpr;
    }
    #endregion

    #region Victory Condition
    public void AddSpriteIcon(ScenarioVictoryID scenarioVictoryID, Sprite sprite)
    {
        victoryConditionSpriteIconsDict[scenarioVictoryID] = sprite;
    }

    /// <summary>
    /// Lenient lookup that falls back to defaultVictoryConditionSpr, not the general placeholder.
    /// </summary>
    public Sprite GetSpriteIcon(ScenarioVictoryID scenarioVictoryID)
    {
        if (victoryConditionSpriteIconsDict.TryGetValue(scenarioVictoryID, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for ScenarioVictoryID:{0}", scenarioVictoryID));
        return defaultVictoryConditionSpr;
    }
    #endregion

    #region Items
    public void AddSpriteIcon(ItemID itemTypeId, Sprite sprite)
    {
        itemSpriteIconsDict[itemTypeId] = sprite;
    }

    /// <summary>
    /// Also reached from GetSpriteIcon(Entity) for RESOURCE entities; a miss yields
    /// defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(ItemID itemTypeId)
    {
        if (itemSpriteIconsDict.TryGetValue(itemTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for ItemID:{0}", itemTypeId));
        return defaultMissingSpr;
    }
    #endregion

    #region Item Categories
    public void AddSpriteIcon(Item.Category itemCategory, Sprite sprite)
    {
        itemCategorySpriteIconsDict[itemCategory] = sprite;
    }

    /// <summary>
    /// Lenient lookup over the item-category table loaded from itemCategorySpriteIconsTextures.
    /// </summary>
    public Sprite GetSpriteIcon(Item.Category itemCategory)
    {
        if (itemCategorySpriteIconsDict.TryGetValue(itemCategory, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for ItemCategory:{0}", itemCategory));
        return defaultMissingSpr;
    }
    #endregion

    #region GlobalStorageCategories
    public void AddSpriteIcon(GlobalStorageCategoryIconUI.Category category, Sprite sprite)
    {
        globalStorageCategorySpriteIconsDict[category] = sprite;
    }

    /// <summary>
    /// Lenient lookup over the table whose names were parsed after a 22-character prefix.
    /// </summary>
    public Sprite GetSpriteIcon(GlobalStorageCategoryIconUI.Category category)
    {
        if (globalStorageCategorySpriteIconsDict.TryGetValue(category, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for GlobalStorageCategoryIconUI.Category:{0}", category));
        return defaultMissingSpr;
    }
    #endregion

    #region ItemGroupPreset
    public Sprite GetSpriteIcon(ItemGroupPreset itemGroupPreset)
    {
        return null;
    }
    #endregion

    #region NaturalResources
    public void AddSpriteIcon(NaturalResourceID naturalResourceTypeId, Sprite sprite)
    {
        naturalResourceSpriteIconsDict[naturalResourceTypeId] = sprite;
    }

    /// <summary>
    /// Lenient lookup; a natural resource with no icon logs and returns defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(NaturalResourceID naturalResourceTypeId)
    {
        if (naturalResourceSpriteIconsDict.TryGetValue(naturalResourceTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for ItemID:{0}", naturalResourceTypeId));
        return defaultMissingSpr;
    }
    #endregion

    #region Animals
    public void AddSpriteIcon(AnimalID animalTypeId, Sprite sprite)
    {
        animalSpriteIconsDict[animalTypeId] = sprite;
    }

    /// <summary>
    /// Lenient lookup; an animal with no icon logs and returns defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(AnimalID animalTypeId)
    {
        if (animalSpriteIconsDict.TryGetValue(animalTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for AnimalID:{0}", animalTypeId));
        return defaultMissingSpr;
    }
    #endregion

    #region Water Content
    public void AddSpriteIcon(WaterContentID waterContentTypeId, Sprite sprite)
    {
        waterContentSpriteIconsDict[waterContentTypeId] = sprite;
    }

    /// <summary>
    /// Also reached from GetSpriteIcon(Entity) for WATER_CONTENT entities; a miss yields
    /// defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(WaterContentID waterContentTypeId)
    {
        if (waterContentSpriteIconsDict.TryGetValue(waterContentTypeId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for WaterContentID:{0}", waterContentTypeId));
        return defaultMissingSpr;
    }
    #endregion

    #region Miscellaneous Content
    public void AddSpriteIcon(Game.MiscellaneousCategory miscCategoryId, Sprite sprite)
    {
        miscellaneousCategorySpriteIconsDict[miscCategoryId] = sprite;
    }

    /// <summary>
    /// Lenient lookup; a category with no icon logs and returns defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(Game.MiscellaneousCategory miscCategoryId)
    {
        if (miscellaneousCategorySpriteIconsDict.TryGetValue(miscCategoryId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for MiscellaneousCategory:{0}", miscCategoryId));
        return defaultMissingSpr;
    }
    #endregion

    #region Construction Panel Build Category Content
    public void AddSpriteIcon(ConstructionPanelUI.BuildCategory buildCategoryId, Sprite sprite)
    {
        buildCategorySpriteIconsDict[buildCategoryId] = sprite;
    }

    /// <summary>
    /// Lenient lookup over the table whose names were parsed after a 14-character prefix.
    /// </summary>
    public Sprite GetSpriteIcon(ConstructionPanelUI.BuildCategory buildCategoryId)
    {
        if (buildCategorySpriteIconsDict.TryGetValue(buildCategoryId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for BuildCategory:{0}", buildCategoryId));
        return defaultMissingSpr;
    }
    #endregion

    #region Item Demand Source Type Icons
    /// <summary>
    /// Strict lookup with no add method, so only source types loaded in Awake succeed; others throw
    /// KeyNotFoundException.
    /// </summary>
    public Sprite GetSpriteIcon(ItemDemandBase.SourceType sourceTypeId)
    {
        return itemDemandSourceTypeSpriteIconsDict[sourceTypeId];
    }
    #endregion

    #region Techs
    public void AddSpriteIcon(TechID techTypeId, Sprite sprite)
    {
        techSpriteIconsDict[techTypeId] = sprite;
    }

    /// <summary>
    /// Lenient lookup; a tech with no icon logs and returns defaultMissingSpr.
    /// </summary>
    public Sprite GetSpriteIcon(TechID techId)
    {
        if (techSpriteIconsDict.TryGetValue(techId, out Sprite sprite))
        {
            return sprite;
        }
        Debug.Log(ReusableData.FormatString("No sprite icon found for TechID:{0}", techId));
        return defaultMissingSpr;
    }
    #endregion

    #region Trader Reputation Icons
    public Sprite GetSpriteIcon(TraderReputation traderReputation)
    {
        // Strict lookup; a reputation value with no loaded sprite throws KeyNotFoundException.
        return traderReputationSpriteIconsDict[traderReputation];
    }
    #endregion

    #region Sculpt Mode Icons
    public Sprite GetSpriteIcon(InputSculptState.SculptMode sculptMode)
    {
        // Strict lookup; a sculpt mode with no loaded sprite throws KeyNotFoundException.
        return sculptModeSpriteIconsDict[sculptMode];
    }
    #endregion

    #region Item Group Preset
    public Sprite GetSpriteIcon(ItemGroupPreset.Type type)
    {
        // Strict lookup keyed by the preset type; a type with no loaded sprite throws
        // KeyNotFoundException.
        return groupPresetSpriteIconsDict[type];
    }
    #endregion

    #region Achievement Updates
    public Sprite GetUnachievedSpriteIcon(AchievementID achievementId)
    {
        // Reads the unearned-state table and throws KeyNotFoundException for an ID that was never
        // loaded.
        return unachievedAchievementSpriteIconsDict[achievementId];
    }

    public Sprite GetAchievedSpriteIcon(AchievementID achievementId)
    {
        // Reads the earned-state table. The two achievement tables are filled independently, so an
        // ID can be present in one and missing from the other.
        return achievedAchievementSpriteIconsDict[achievementId];
    }
    #endregion
}
