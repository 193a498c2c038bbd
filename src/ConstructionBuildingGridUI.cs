/*
 * Builds and runs the row of construction icons for the construction panel, switching between
 * building categories, land routes, road bridges and tracks. InitGame must run first: it resets
 * the per-category memory, builds the building order table, picks up tutorial filters and listens
 * for tech research. Open, ChangeCategory and SelectCategory set constructionType (and for
 * buildings currentCategory) and call Redraw, which dispatches to one Draw method. Each Draw
 * method returns all pooled icons, fetches fresh ones, attaches a click handler and appends them
 * to entityIcons. Click handlers switch the InputManager mode, store currentEntityInfo and notify
 * ConstructionPanelUI; the static custom order is shared by all instances and applies at the next
 * InitGame or Reload.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionBuildingGridUI : BaseMonoBehaviour
{
    public Age currentAge { get; private set; }

    /// <summary>
    /// Maps a building id to its position in the active weighting list; DrawBuildings uses it both
    /// to drop buildings that have no position and to sort the rest.
    /// </summary>
    Dictionary<BuildingID, int> buildingOrderDict = new Dictionary<BuildingID, int>(BuildingIDComparer.instance);
    /// <summary>
    /// Icons currently shown, in draw order; every Draw method and Close clear it right after
    /// returning the pooled icons, so it does not keep icons that went back to the pool.
    /// </summary>
    List<ConstructionEntityIconUI> entityIcons = new List<ConstructionEntityIconUI>();

    public HorizontalLayoutGroup holder;
    public ToggleGroup entityToggleGroup;

    /// <summary>
    /// Static, so one custom order is shared by every grid; when non-null and non-empty it replaces
    /// the global weightings at the next ProcessBuildingOrder, and UnInitGame sets it back to null.
    /// </summary>
    static List<BuildingID> customOrderedBuildingTypeIds;

    /// <summary>
    /// Empty means every building icon is interactable; non-empty means only the listed ids are,
    /// e.g. after ClearEnabledBuildings only Colony_Ship plus whatever EnableBuildings adds.
    /// </summary>
    HashSet<BuildingID> enabledBuildingsHash = new HashSet<BuildingID>();
    /// <summary>
    /// Last building clicked in each category, so DrawBuildings can turn the same icon back on when
    /// the category is shown again with isAutoSelect set.
    /// </summary>
    Dictionary<Building.Category, BuildingID> lastSelectedBuildingInCategory = new Dictionary<Building.Category, BuildingID>();

    /// <summary>
    /// Set by every click handler; ForceToCategory reads its type and casts it to BuildingInfo when
    /// it is a building.
    /// </summary>
    public EntityInfo currentEntityInfo;
    List<BuildingInfo> buildingInfos = new List<BuildingInfo>();
    List<LandRouteInfo> landRouteInfos = new List<LandRouteInfo>();

    public Building.Category currentCategory { get; private set; }
    public ConstructionType constructionType { get; private set; }

    ConstructionPanelUI constructionPanelUI;

    /// <summary>
    /// Age passed to the next building click that arrives through a toggle; the one-argument
    /// BuildingIcon_onClick uses it once and then resets it to _NONE.
    /// </summary>
    Age presetAge = Age._NONE;

    /// <summary>
    /// Read only by DrawLandRoutes to make road or path icons non-interactable; InitGame resets
    /// both to false.
    /// </summary>
    public bool isRoadsDisabled;
    public bool isPathsDisabled;

    /// <summary>
    /// A null or empty visible set shows every building; a non-empty one acts as a whitelist, and
    /// the hidden set is then applied as a blacklist on top of it.
    /// </summary>
    HashSet<BuildingID> visibleBuildingsFilterHash;
    HashSet<BuildingID> hiddenBuildingsFilterHash;

    /// <summary>
    /// When true the Draw methods turn a default icon on; the path, track, signal and tunnel
    /// handlers set it false while they run and back to true when they return.
    /// </summary>
    [HideInInspector]
    public bool isAutoSelect;

    bool hasInited = false;

    /// <summary>
    /// None makes Redraw draw nothing; Open turns None into LandRoutes.
    /// </summary>
    public enum ConstructionType
    {
        None,
        Building,
        LandRoutes,
        Track,
        Bridge,
    }

    public void InitGame(ConstructionPanelUI constructionPanelUI)
    {
        this.constructionPanelUI = constructionPanelUI;

        // Seeds every category with None so each later lookup in lastSelectedBuildingInCategory
        // finds an entry.
        foreach (Building.Category eachCategory in EnumUtil.GetValues<Building.Category>())
        {
            lastSelectedBuildingInCategory[eachCategory] = BuildingID.None;
        }

        currentCategory = Building.Category.None;

        // Must run before any DrawBuildings, since an empty order table would filter out every
        // building.
        ProcessBuildingOrder();

        // The tutorial's sets are assigned as the same objects, so changes the tutorial manager
        // makes to them show up at the next DrawBuildings without another FilterBuildings call.
        if (Game.instance.tutorialManager2 != null
            && Game.instance.tutorialManager2.currentTutorial != null)
        {
            visibleBuildingsFilterHash = Game.instance.tutorialManager2.visibleBuildingsHash;
            hiddenBuildingsFilterHash = Game.instance.tutorialManager2.hiddenBuildingsHash;
        }
        else
        {
            visibleBuildingsFilterHash = null;
            hiddenBuildingsFilterHash = null;
        }

        isAutoSelect = true;
        isPathsDisabled = false;
        isRoadsDisabled = false;

        // On each tech researched, OnResearchedTech refreshes the locked state of the icons on
        // screen.
        GameEventAggregator.Listen(this, "meResearchedTech", OnResearchedTech);

        hasInited = true;
    }

    /// <summary>
    /// Returns pooled icons and resets enabled set, filters, selection, type, category and the
    /// static custom order, so a later InitGame starts from the global weightings.
    /// </summary>
    public void UnInitGame()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ConstructionEntityIconUI>();
        enabledBuildingsHash.Clear();
        visibleBuildingsFilterHash = null;
        hiddenBuildingsFilterHash = null;
        currentEntityInfo = null;
        constructionType = ConstructionType.None;
        currentCategory = Building.Category.None;
        customOrderedBuildingTypeIds = null;
    }

    /// <summary>
    /// ProcessBuildingOrder ranks entries by their position in the list; the weight value itself is
    /// not compared there.
    /// </summary>
    [System.Serializable]
    public class BuildingWeighting
    {
        public BuildingID buildingTypeId;
        public int weight;
    }

    /// <summary>
    /// Copies the caller's list, so later edits to that list do not change the order; it takes
    /// effect only when ProcessBuildingOrder next runs through InitGame or Reload.
    /// </summary>
    public static void SetCustomBuildings(List<BuildingID> newBuildings)
    {
        customOrderedBuildingTypeIds = new List<BuildingID>(newBuildings);
    }

    public void Reload()
    {
        // Rebuilds the order table, e.g. after SetCustomBuildings; icons already drawn keep their
        // order until the next DrawBuildings.
        ProcessBuildingOrder();
    }

    /// <summary>
    /// Rebuilds buildingOrderDict from either the global weightings spec or the custom list, keyed
    /// by id with the list index as rank.
    /// </summary>
    void ProcessBuildingOrder()
    {
        buildingOrderDict.Clear();

        List<BuildingWeighting> originalBuildingWeightings;
        if (customOrderedBuildingTypeIds == null
            || customOrderedBuildingTypeIds.Count <= 0)
        {
            originalBuildingWeightings = ResourceSingleton<UISettingsManager>.Instance.globalBuildingWeightingsSpec.buildingWeightings;
        }
        else
        {
            originalBuildingWeightings = new List<BuildingWeighting>();

            // Custom ids get weights 100, 200, 300 and so on, but only their index reaches the
            // table: [A, B, C] gives A→0, B→1, C→2.
            int weightIndex = 100;
            foreach (BuildingID eachBuildingTypeId in customOrderedBuildingTypeIds)
            {
                originalBuildingWeightings.Add(new BuildingWeighting() { buildingTypeId = eachBuildingTypeId, weight = weightIndex });
                weightIndex += 100;
            }
        }

        int count = originalBuildingWeightings.Count;
        for (int i = 0; i < count; i++)
        {
            // A repeated id is overwritten, so it keeps the index of its last occurrence: [A, B,
            // A] gives A→2, B→1.
            buildingOrderDict[originalBuildingWeightings[i].buildingTypeId] = i;
        }
    }

    void OnResearchedTech()
    {
        // An inactive grid skips the refresh entirely.
        if (!gameObject.activeSelf)
        {
            return;
        }

        foreach (ConstructionEntityIconUI eachConstructionEntityIconUI in entityIcons)
        {
            eachConstructionEntityIconUI.RefreshLocked();
        }
    }

    public void Open()
    {
        // Only the first open defaults to land routes; later opens keep whatever type was last
        // chosen.
        if (constructionType == ConstructionType.None)
        {
            constructionType = ConstructionType.LandRoutes;
        }

        Redraw();
    }

    /// <summary>
    /// Deactivates the grid and empties entityIcons, so later loops such as
    /// RefreshAllIconNotifications or OnResearchedTech find nothing to touch.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ConstructionEntityIconUI>();
        entityIcons.Clear();
    }

    public void RefreshAllIconNotifications()
    {
        foreach (ConstructionEntityIconUI eachConstructionEntityIconUI in entityIcons)
        {
            eachConstructionEntityIconUI.RefreshNotification();
        }
    }

    /// <summary>
    /// An empty enabled set means no restriction; icons already drawn keep their interactable state
    /// until the next DrawBuildings.
    /// </summary>
    public void EnableAllBuildings()
    {
        enabledBuildingsHash.Clear();
    }

    /// <summary>
    /// Leaves Colony_Ship as the only enabled building and turns every current toggle off;
    /// interactability changes only at the next DrawBuildings.
    /// </summary>
    public void ClearEnabledBuildings()
    {
        enabledBuildingsHash.Clear();
        enabledBuildingsHash.Add(BuildingID.Colony_Ship);

        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            entityIcons[i].mainTgl.isOn = false;
        }
    }

    public void EnableBuildings(BuildingID buildingGroupId)
    {
        enabledBuildingsHash.Add(buildingGroupId);
    }

    /// <summary>
    /// Stores the filters and redraws at once only when the grid is active on the building tab;
    /// otherwise they apply at the next DrawBuildings.
    /// </summary>
    public void FilterBuildings(HashSet<BuildingID> visibleBuildingsFilterHash, HashSet<BuildingID> hiddenBuildingsFilterHash)
    {
        this.visibleBuildingsFilterHash = visibleBuildingsFilterHash;
        this.hiddenBuildingsFilterHash = hiddenBuildingsFilterHash;
        if (gameObject.activeSelf
            && constructionType == ConstructionType.Building)
        {
            Redraw();
        }
    }

    /// <summary>
    /// Switching to a non-building type clears currentCategory, so a building clicked there, such
    /// as the bridge depot, is recorded under None.
    /// </summary>
    public void ChangeCategory(ConstructionType constructionType)
    {
        this.constructionType = constructionType;
        if (this.constructionType != ConstructionType.Building)
        {
            currentCategory = Building.Category.None;
        }

        Redraw();
    }

    /// <summary>
    /// Forces the type to Building along with the category, then redraws.
    /// </summary>
    public void ChangeCategory(Building.Category category)
    {
        constructionType = ConstructionType.Building;
        currentCategory = category;

        Redraw();
    }


    /// <summary>
    /// On the same category, moves selection to the next unlocked icon after the current building,
    /// wrapping to the start; on another category, turns on the panel's toggle for it, converting
    /// Building.Category directly to BuildCategory, the reverse of SelectCategory's cast.
    /// </summary>
    public void ForceToCategory(Building.Category category)
    {
        if (currentCategory == category)
        {
            // If already on the same type, then switch to next building in the list.
            int entityIconCount = entityIcons.Count;
            if (entityIconCount > 1)
            {
                for (int i = 0; i < entityIconCount; i++)
                {
                    // currentEntityInfo is dereferenced here, so a category repeat needs a
                    // selection made beforehand.
                    if (currentEntityInfo.type == EntityInfo.Type.BUILDING
                        && entityIcons[i].buildingTypeId == ((BuildingInfo)currentEntityInfo).typeId)
                    {
                        int nextIndex = i + 1;

                        // count rises each time j reaches nextIndex; the second arrival means a
                        // full lap without an unlocked icon and ends the search. With 4 icons and
                        // the current one at index 3, j goes 4, wraps to 0, then 1, 2, and stops
                        // at 3.
                        int count = 0;
                        for (int j = nextIndex; j != i; j++)
                        {
                            if (j == nextIndex)
                            {
                                count++;
                            }

                            if (count > 1)
                            {
                                return;
                            }

                            if (j >= entityIconCount)
                            {
                                j = 0;
                            }

                            if (entityIcons[j].isUnlocked)
                            {
                                ForceSelect(entityIcons[j].buildingTypeId);
                                return;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (constructionPanelUI.TryGetEntryUI((ConstructionPanelUI.BuildCategory)category, out ConstructionPanelBuildCategoryEntryUI entryUI))
            {
                entryUI.mainTgl.isOn = true;
            }
        }
    }

    /// <summary>
    /// Does nothing when land routes already show; otherwise turns on the panel's Path toggle.
    /// ForceToRoadBridges and ForceToTracks follow the same pattern.
    /// </summary>
    public void ForceToLandRoutes()
    {
        if (constructionType == ConstructionType.LandRoutes) { return; }

        if (constructionPanelUI.TryGetEntryUI(ConstructionPanelUI.BuildCategory.Path, out ConstructionPanelBuildCategoryEntryUI entryUI))
        {
            entryUI.mainTgl.isOn = true;
        }
    }

    public void ForceToRoadBridges()
    {
        // Already showing bridges, so the toggle is left alone.
        if (constructionType == ConstructionType.Bridge) { return; }

        if (constructionPanelUI.TryGetEntryUI(ConstructionPanelUI.BuildCategory.RoadBridges, out ConstructionPanelBuildCategoryEntryUI entryUI))
        {
            entryUI.mainTgl.isOn = true;
        }
    }

    public void ForceToTracks()
    {
        // Already showing tracks, so the toggle is left alone.
        if (constructionType == ConstructionType.Track) { return; }

        if (constructionPanelUI.TryGetEntryUI(ConstructionPanelUI.BuildCategory.Tracks, out ConstructionPanelBuildCategoryEntryUI entryUI))
        {
            entryUI.mainTgl.isOn = true;
        }
    }

    /// <summary>
    /// Draws the icon set for constructionType; None draws nothing and leaves existing icons as
    /// they are.
    /// </summary>
    public void Redraw()
    {
        switch (constructionType)
        {
            case ConstructionType.Building:
                DrawBuildings();
                break;

            case ConstructionType.LandRoutes:
                DrawLandRoutes();
                break;

            case ConstructionType.Bridge:
                DrawBridges();
                break;

            case ConstructionType.Track:
                DrawTracks();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Lists the buildings available to the local player in currentCategory, drops those without an
    /// order, sorts them, applies filters and enabled state, then turns one icon on.
    /// </summary>
    public void DrawBuildings()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ConstructionEntityIconUI>();
        entityIcons.Clear();
        buildingInfos.Clear();
        // The codex fills the cleared buildingInfos list for the current category.
        Game.instance.codex.GetAvailableBuildingsToBuild(Player.me, currentCategory, buildingInfos);

        // Remove all the buildings which do not have a designated order.
        for (int i = buildingInfos.Count - 1; i >= 0; i--)
        {
            if (!buildingOrderDict.ContainsKey(buildingInfos[i].typeId))
            {
                buildingInfos.RemoveAt(i);
            }
        }

        // After the removal loop every id is in the table, so the error logs cannot fire; ranks
        // sort ascending, e.g. A→0, B→2, C→1 draws A, C, B.
        buildingInfos.Sort((BuildingInfo b1, BuildingInfo b2) =>
        {
            if (!buildingOrderDict.ContainsKey(b1.typeId))
            {
                Debug.LogError("buildingOrderDict doesn't contain: " + b1.typeId);
            }
            if (!buildingOrderDict.ContainsKey(b2.typeId))
            {
                Debug.LogError("buildingOrderDict doesn't contain: " + b2.typeId);
            }
            return buildingOrderDict[b1.typeId].CompareTo(buildingOrderDict[b2.typeId]);
        });

        int count = buildingInfos.Count;
        for (int i = 0; i < count; i++)
        {
            BuildingID buildingTypeId = buildingInfos[i].typeId;

            // A non-empty visible set skips every id it does not contain.
            if (visibleBuildingsFilterHash != null
                && visibleBuildingsFilterHash.Count > 0)
            {
                if (!visibleBuildingsFilterHash.Contains(buildingTypeId))
                {
                    continue;
                }
            }

            if (hiddenBuildingsFilterHash != null
                && hiddenBuildingsFilterHash.Contains(buildingTypeId))
            {
                continue;
            }

            ConstructionEntityIconUI constructionIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionEntityIconUI>();
            constructionIconUI.Init(buildingTypeId, entityToggleGroup);

            // With enabledBuildingsHash {Colony_Ship}, only the Colony_Ship icon stays
            // interactable; with an empty set all of them do.
            bool isEnabled = true;
            if (enabledBuildingsHash.Count > 0)
            {
                if (enabledBuildingsHash.Contains(buildingTypeId))
                {
                    isEnabled = true;
                }
                else
                {
                    isEnabled = false;
                }
            }

            constructionIconUI.mainTgl.interactable = isEnabled;
            constructionIconUI.onClick += BuildingIcon_onClick;
            constructionIconUI.Activate(holder.transform, true);

            entityIcons.Add(constructionIconUI);
        }

        // First tries to turn the last building clicked in this category back on, scanning from
        // the end and taking it only if interactable.
        bool drewLastSelected = false;

        if (isAutoSelect)
        {
            int count2 = entityIcons.Count;
            for (int i = count2 - 1; i >= 0; i--)
            {
                if (lastSelectedBuildingInCategory.TryGetValue(currentCategory, out BuildingID lastSelectedId))
                {
                    if (entityIcons[i].buildingTypeId == lastSelectedId
                        && entityIcons[i].mainTgl.interactable)
                    {
                        entityIcons[i].mainTgl.isOn = true;
                        drewLastSelected = true;
                        break;
                    }
                }
            }
        }

        // Fallback, which runs even when isAutoSelect is false: turns on the first interactable
        // icon whose id is not None.
        if (drewLastSelected == false)
        {
            int count2 = entityIcons.Count;
            for (int i = 0; i < count2; i++)
            {
                if (entityIcons[i].buildingTypeId != BuildingID.None
                    && entityIcons[i].mainTgl.interactable)
                {
                    entityIcons[i].mainTgl.isOn = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Shows land-route icons: sandbox games with free land routes get every path the codex offers;
    /// otherwise dirt road then dirt path, so the road is index 0.
    /// </summary>
    void DrawLandRoutes()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ConstructionEntityIconUI>();
        entityIcons.Clear();
        landRouteInfos.Clear();

        if (Game.instance.isSandbox && Game.instance.isFreeLandRoutes)
        {
            Game.instance.codex.GetAvailablePathsToBuild(landRouteInfos, Player.me);
        }
        else
        {
            landRouteInfos.Add(LandRouteID.DIRT_ROAD.ToInfo());
            landRouteInfos.Add(LandRouteID.DIRT_PATH.ToInfo());
        }

        int count = landRouteInfos.Count;
        for (int i = 0; i < count; i++)
        {
            ConstructionEntityIconUI constructionIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionEntityIconUI>();
            constructionIconUI.Init(landRouteInfos[i].typeId, entityToggleGroup);

            // A disabled type's icon becomes non-interactable; an enabled one starts with its
            // toggle off.
            if (landRouteInfos[i].typeId.IsPath())
            {
                constructionIconUI.mainTgl.interactable = !isPathsDisabled;
                if (!isPathsDisabled)
                {
                    constructionIconUI.mainTgl.isOn = false;
                }
            }
            else if (landRouteInfos[i].typeId.IsRoad())
            {
                constructionIconUI.mainTgl.interactable = !isRoadsDisabled;
                if (!isRoadsDisabled)
                {
                    constructionIconUI.mainTgl.isOn = false;
                }
            }

            constructionIconUI.onClick += PathIcon_onClick;
            constructionIconUI.Activate(holder.transform, true);

            entityIcons.Add(constructionIconUI);
        }

        if (isAutoSelect)
        {
            // Auto-selects index 0 only when roads are enabled; in the fixed list that is the dirt
            // road.
            if (!isRoadsDisabled)
            {
                entityIcons[0].mainTgl.isOn = true;
            }
        }
    }

    /// <summary>
    /// Shows the three road bridge types followed by the bridge construction depot building.
    /// </summary>
    void DrawBridges()
    {
        // Remove all current entities.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ConstructionEntityIconUI>();
        entityIcons.Clear();

        List<RoadBridgeInfo> roadBridgeInfos = new List<RoadBridgeInfo>
        {
            RoadBridgeID.Wood.ToInfo(),
            RoadBridgeID.Iron.ToInfo(),
            RoadBridgeID.Steel.ToInfo()
        };

        int count = roadBridgeInfos.Count;
        for (int i = 0; i < count; i++)
        {
            ConstructionEntityIconUI constructionIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionEntityIconUI>();
            constructionIconUI.Init(roadBridgeInfos[i].typeId, entityToggleGroup);
            constructionIconUI.onClick += RoadBridgeIcon_onClick;
            constructionIconUI.Activate(holder.transform, true);

            entityIcons.Add(constructionIconUI);
        }

        ConstructionEntityIconUI constructionEntityIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionEntityIconUI>();
        constructionEntityIconUI.Init(BuildingID.RoadBridge_ConstructionDepot, entityToggleGroup);
        constructionEntityIconUI.mainTgl.interactable = true;
        // The depot goes through the building handler, so clicking it switches to BUILD mode and
        // is recorded in lastSelectedBuildingInCategory under currentCategory.
        constructionEntityIconUI.onClick += BuildingIcon_onClick;
        constructionEntityIconUI.Activate(holder.transform, true);

        entityIcons.Add(constructionEntityIconUI);

        // Set the default
        entityIcons[0].mainTgl.isOn = true;
    }

    /// <summary>
    /// Shows the standard track, the one-way sign and, when rail tunnels are enabled, the brick
    /// tunnel, each with its own handler and input mode.
    /// </summary>
    void DrawTracks()
    {
        // Remove all current entities.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ConstructionEntityIconUI>();
        entityIcons.Clear();

        // We should only have a track icon for each track type
        // Because we only have one track type for now, there is only one menu icon
        ConstructionEntityIconUI constructionIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionEntityIconUI>();
        constructionIconUI.Init(TrackID.STANDARD, entityToggleGroup);
        constructionIconUI.onClick += TrackIcon_onClick;
        constructionIconUI.Activate(holder.transform, true);

        entityIcons.Add(constructionIconUI);

        constructionIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionEntityIconUI>();
        constructionIconUI.Init(StructureID.One_Way_Sign, entityToggleGroup);
        constructionIconUI.onClick += PlaceSignalIcon_onClick;
        constructionIconUI.Activate(holder.transform, true);

        entityIcons.Add(constructionIconUI);

        // The tunnel icon is added only when rail tunnels are enabled in UI settings.
        if (ResourceSingleton<UISettingsManager>.Instance.isRailTunnelsEnabled)
        {
            constructionIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionEntityIconUI>();
            constructionIconUI.Init(TunnelID.Brick, entityToggleGroup);
            constructionIconUI.onClick += PlaceTunnelIcon_onClick;
            constructionIconUI.Activate(holder.transform, true);

            entityIcons.Add(constructionIconUI);
        }

        // Index 0 is the standard track.
        if (isAutoSelect)
        {
            entityIcons[0].mainTgl.isOn = true;
        }
    }

    /// <summary>
    /// Finds the icon for buildingId; if its toggle is already on it calls the handler directly
    /// with the given age, otherwise it stores the age for the toggle-driven handler and turns the
    /// toggle on. An id not on screen does nothing.
    /// </summary>
    public void ForceSelect(BuildingID buildingId, Age presetAge = Age._NONE)
    {
        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            if (entityIcons[i].buildingTypeId == buildingId)
            {
                if (entityIcons[i].mainTgl.isOn)
                {
                    BuildingIcon_onClick(entityIcons[i], presetAge);
                    return;
                }

                this.presetAge = presetAge;
                entityIcons[i].mainTgl.isOn = true;
                return;
            }
        }
    }

    /// <summary>
    /// Same pattern for road bridges, without an age; an id not on screen does nothing.
    /// </summary>
    public void ForceSelect(RoadBridgeID roadBridgeID)
    {
        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            if (entityIcons[i].roadBridgeTypeId == roadBridgeID)
            {
                if (entityIcons[i].mainTgl.isOn)
                {
                    RoadBridgeIcon_onClick(entityIcons[i]);
                    return;
                }

                presetAge = presetAge;
                entityIcons[i].mainTgl.isOn = true;
                return;
            }
        }
    }

    /// <summary>
    /// Same pattern for land routes, but if no icon matches it redraws the land-route icons and
    /// searches once more; constructionType is left unchanged by that redraw.
    /// </summary>
    public void ForceSelect(LandRouteID landRouteTypeId)
    {
        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            if (entityIcons[i].landRouteTypeId == landRouteTypeId)
            {
                if (entityIcons[i].mainTgl.isOn)
                {
                    PathIcon_onClick(entityIcons[i]);
                    return;
                }

                entityIcons[i].mainTgl.isOn = true;
                return;
            }
        }

        DrawLandRoutes();

        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            if (entityIcons[i].landRouteTypeId == landRouteTypeId)
            {
                if (entityIcons[i].mainTgl.isOn)
                {
                    PathIcon_onClick(entityIcons[i]);
                    return;
                }

                entityIcons[i].mainTgl.isOn = true;
                return;
            }
        }
    }

    /// <summary>
    /// Consumes the stored presetAge so it applies to one selection only.
    /// </summary>
    void BuildingIcon_onClick(ConstructionEntityIconUI obj)
    {
        BuildingIcon_onClick(obj, presetAge);
        presetAge = Age._NONE;
    }

    /// <summary>
    /// Switches to BUILD mode, stores the building's info, passes icon and age to the panel, and
    /// records the building as last selected for currentCategory.
    /// </summary>
    void BuildingIcon_onClick(ConstructionEntityIconUI obj, Age presetAge)
    {
        InputManager.instance.SwitchInputMode(InputManager.InputMode.BUILD);
        currentEntityInfo = obj.GetEntityInfo();
        constructionPanelUI.OnIconSelected(obj, presetAge);

        lastSelectedBuildingInCategory[currentCategory] = obj.buildingTypeId;
    }

    /// <summary>
    /// Paths switch to PATH mode and roads to ROAD mode, then the chosen type is handed to the
    /// matching input state; isAutoSelect is false for the duration.
    /// </summary>
    void PathIcon_onClick(ConstructionEntityIconUI obj)
    {
        LandRouteID landRouteID = obj.landRouteTypeId;

        isAutoSelect = false;

        if (landRouteID.IsPath())
        {
            InputManager.instance.SwitchInputMode(InputManager.InputMode.PATH);
            // If the switch did not take, it is logged and tried once more.
            if (InputManager.instance.currentInputState.inputMode != InputManager.InputMode.PATH)
            {
                Debug.LogError("Should be InputMode.PATH - still is " + InputManager.instance.currentInputState.inputMode);
                InputManager.instance.SwitchInputMode(InputManager.InputMode.PATH);
            }

            // The cast runs only when the mode really is PATH, so it never applies to another
            // input state.
            if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.PATH)
            {
                ((InputPathState)InputManager.instance.currentInputState).ChangePathType(landRouteID);
            }
        }
        else
        {
            InputManager.instance.SwitchInputMode(InputManager.InputMode.ROAD);
            if (InputManager.instance.currentInputState.inputMode != InputManager.InputMode.ROAD)
            {
                Debug.LogError("Should be InputMode.ROAD - still is " + InputManager.instance.currentInputState.inputMode);
                InputManager.instance.SwitchInputMode(InputManager.InputMode.ROAD);
            }

            // Likewise the road cast runs only in ROAD mode.
            if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.ROAD)
            {
                ((InputRoadState)InputManager.instance.currentInputState).ChangeRoadType(landRouteID);
            }
        }

        currentEntityInfo = landRouteID.ToInfo();
        // A null icon is passed for every non-building selection.
        constructionPanelUI.OnIconSelected(null);

        isAutoSelect = true;
    }

    /// <summary>
    /// Switches to ROAD_BRIDGE mode and expects the current input state after the switch to be an
    /// InputRoadBridgeState for the cast.
    /// </summary>
    void RoadBridgeIcon_onClick(ConstructionEntityIconUI obj)
    {
        InputManager.instance.SwitchInputMode(InputManager.InputMode.ROAD_BRIDGE);
        ((InputRoadBridgeState)InputManager.instance.currentInputState).ChangeRoadBridgeType(obj.roadBridgeTypeId);
        currentEntityInfo = obj.roadBridgeTypeId.ToInfo();
        constructionPanelUI.OnIconSelected(null);
    }

    /// <summary>
    /// Tracks notify the panel through OnTrackIconSelected rather than OnIconSelected.
    /// </summary>
    void TrackIcon_onClick(ConstructionEntityIconUI iconUI)
    {
        isAutoSelect = false;
        InputManager.instance.SwitchInputMode(InputManager.InputMode.TRACK);
        currentEntityInfo = iconUI.trackId.ToInfo();
        constructionPanelUI.OnTrackIconSelected();

        isAutoSelect = true;
    }

    /// <summary>
    /// Switches to PLACE_SIGNAL mode with the sign's structure info.
    /// </summary>
    void PlaceSignalIcon_onClick(ConstructionEntityIconUI iconUI)
    {
        isAutoSelect = false;
        InputManager.instance.SwitchInputMode(InputManager.InputMode.PLACE_SIGNAL);
        currentEntityInfo = iconUI.structureId.ToInfo();
        constructionPanelUI.OnIconSelected(null);

        isAutoSelect = true;
    }

    /// <summary>
    /// Switches to TRAIN_TUNNEL mode with the tunnel's info.
    /// </summary>
    void PlaceTunnelIcon_onClick(ConstructionEntityIconUI iconUI)
    {
        isAutoSelect = false;
        InputManager.instance.SwitchInputMode(InputManager.InputMode.TRAIN_TUNNEL);
        currentEntityInfo = iconUI.tunnelId.ToInfo();
        constructionPanelUI.OnIconSelected(null);

        isAutoSelect = true;
    }

    /// <summary>
    /// Asks each icon on screen to refresh itself.
    /// </summary>
    public void Refresh()
    {
        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            entityIcons[i].Refresh();
        }
    }

    /// <summary>
    /// Path, Tracks and RoadBridges map to their construction types; any other BuildCategory value
    /// is cast straight to Building.Category.
    /// </summary>
    public void SelectCategory(ConstructionPanelUI.BuildCategory buildCategory)
    {
        switch (buildCategory)
        {
            case ConstructionPanelUI.BuildCategory.Path:
                ChangeCategory(ConstructionType.LandRoutes);
                break;

            case ConstructionPanelUI.BuildCategory.Tracks:
                ChangeCategory(ConstructionType.Track);
                break;

            case ConstructionPanelUI.BuildCategory.RoadBridges:
                ChangeCategory(ConstructionType.Bridge);
                break;

            default:
                ChangeCategory((Building.Category)buildCategory);
                break;
        }
    }

    /// <summary>
    /// Prompts every icon with the id, not only the first.
    /// </summary>
    public void PromptIcon(BuildingID buildingTypeId)
    {
        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            if (entityIcons[i].buildingTypeId == buildingTypeId)
            {
                entityIcons[i].Prompt();
            }
        }
    }

    /// <summary>
    /// Prompts every icon with the land-route id, not only the first.
    /// </summary>
    public void PromptIcon(LandRouteID landRouteTypeId)
    {
        for (int i = entityIcons.Count - 1; i >= 0; i--)
        {
            if (entityIcons[i].landRouteTypeId == landRouteTypeId)
            {
                entityIcons[i].Prompt();
            }
        }
    }
}
