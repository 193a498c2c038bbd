/*
 * Drives one pooled button in the construction panel for a single buildable thing: a building,
 * land route, road bridge, track, structure or tunnel. Each public Init overload first calls Reset
 * so that only one id property holds a real value. It then fills the icon, title and hotkey text,
 * and finally attaches the toggle to the shared group. GetEntityInfo and RefreshLocked choose
 * their branch by which id is set. Activate refreshes the badge and lock state when the pooled
 * item comes into use, Deactivate clears ids and listeners before it returns to the pool, and
 * clicks reach listeners through onClick via Toggle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class ConstructionEntityIconUI : AssetPoolItem
{
    /// <summary>
    /// Raised with this icon when its toggle turns on; it is cleared in Deactivate so a reused item
    /// does not call handlers from an earlier use.
    /// </summary>
    public event Action<ConstructionEntityIconUI> onClick;

    public Image backgroundImg;
    /// <summary>
    /// The three unproduced colours tint the background, icon and title while the item is locked;
    /// unlocked items use white instead.
    /// </summary>
    public Color backgroundUnproducedCol;
    public Toggle mainTgl;
    public Transform iconHolder;
    public Image iconImg;
    public Color iconUnproducedCol;
    public TextMeshProUGUI titleLbl;
    public Color titleUnproducedCol;
    public TextMeshProUGUI hotkeyLbl;
    public GameObject ageLockedGrp;
    public TextMeshProUGUI ageLockedLbl;
    public GameObject newlyValidNotificationGrp;

    private BuildingIconUI buildingIconUI;

    /// <summary>
    /// After an Init overload only one of these ids is expected to hold a real value; the others
    /// keep the none values set by Reset.
    /// </summary>
    public BuildingID buildingTypeId { get; private set; }
    public LandRouteID landRouteTypeId { get; private set; }
    public RoadBridgeID roadBridgeTypeId { get; private set; }
    public TrackID trackId { get; private set; }
    public StructureID structureId { get; private set; }
    public TunnelID tunnelId { get; private set; }
    public bool isUnlocked { get; private set; }

    public void Init(BuildingID buildingTypeId, ToggleGroup toggleGroup)
    {
        this.Reset();

        this.buildingTypeId = buildingTypeId;

        // Word wrapping is turned off for the zh-CN, zh-TW and jp language codes and turned on for
        // every other code.
        this.titleLbl.enableWordWrapping =
            LocalizationManager.CurrentLanguageCode != "zh-CN" &&
            LocalizationManager.CurrentLanguageCode != "zh-TW" &&
            LocalizationManager.CurrentLanguageCode != "jp";

        var buildingInfo = buildingTypeId.ToInfo();

        // The player's last selected age for this type is used first, and LEVEL_1 is used when
        // none is stored. If the building lacks that age, the highest available age is used, and
        // if that is _NONE, the building's lowest age. For example, with no stored age, a building
        // without LEVEL_1 and no available age gets its lowest age.
        var lastSelectedAge = Age.LEVEL_1;

        if (Player.me.lastSelectedBuildingAgeDict.ContainsKey(buildingTypeId))
            lastSelectedAge = Player.me.lastSelectedBuildingAgeDict[buildingTypeId];

        if (!buildingInfo.HasAge(lastSelectedAge))
        {
            lastSelectedAge = Player.me.GetHighestAvailableAgeForBuildingTypeId(buildingTypeId);

            if (lastSelectedAge == Age._NONE)
                lastSelectedAge = Player.me.GetLowestAgeForBuildingTypeId(buildingTypeId);
        }

        UpdateIcon(lastSelectedAge);

        // The toggle is wired after the sprite is set and before RefreshBuilding, which reads
        // mainTgl.isOn to decide whether to raise onClick.
        this.Init(toggleGroup);

        RefreshBuilding();
    }

    /// <summary>
    /// Checks the building, land route and road bridge ids in that order and returns the info of
    /// the first one set; track, structure and tunnel icons get null.
    /// </summary>
    public EntityInfo GetEntityInfo()
    {
        if (buildingTypeId != BuildingID.None)
            return buildingTypeId.ToInfo();
        else if (landRouteTypeId != LandRouteID._None)
            return landRouteTypeId.ToInfo();
        else if (roadBridgeTypeId != RoadBridgeID._None)
            return roadBridgeTypeId.ToInfo();

        return null;
    }

    public void UpdateIcon(Age age)
    {
        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(this.buildingTypeId, age);
    }

    /// <summary>
    /// Fills the title and the category hotkey hint, then recomputes lock state; if the toggle is
    /// already on, it raises onClick so listeners see the refreshed entry.
    /// </summary>
    void RefreshBuilding()
    {
        this.titleLbl.text = this.buildingTypeId.ToName();

        bool showHotkeyIndicator = !GameUI.instance.constructionPanelUI.areHotkeysDisabled;

        if (showHotkeyIndicator)
        {
            // Each category maps to its own construction hotkey and shows that key's name in
            // square brackets; a category with no case, or disabled hotkeys, leaves the label
            // empty.
            switch (this.buildingTypeId.ToInfo().category)
            {
                case Building.Category.Residential:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatResidential].ToName()}]";
                    break;

                case Building.Category.Food_Production1:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatFood1].ToName()}]";
                    break;

                case Building.Category.Food_Production2:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatFood2].ToName()}]";
                    break;

                case Building.Category.Item_Production:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatProduction].ToName()}]";
                    break;

                case Building.Category.Resource_Collection:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatResourceCollection].ToName()}]";

                    break;

                case Building.Category.Military:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatMilitary].ToName()}]";
                    break;

                case Building.Category.Transport:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatTransport].ToName()}]";
                    break;

                case Building.Category.Storage:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatStorage].ToName()}]";
                    break;

                case Building.Category.Special:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatSpecial].ToName()}]";
                    break;

                case Building.Category.Research:
                    this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatResearch].ToName()}]";
                    break;

                default:
                    this.hotkeyLbl.text = "";
                    break;
            }
        }
        else this.hotkeyLbl.text = "";

        RefreshLocked();

        if (mainTgl.isOn && onClick != null)
            onClick(this);
    }

    /// <summary>
    /// Land routes have no age, so the sprite is looked up by id alone and the age-locked text is
    /// cleared; paths and roads each show their own hotkey, and other route types show none.
    /// </summary>
    public void Init(LandRouteID landRouteTypeId, ToggleGroup toggleGroup)
    {
        this.Reset();

        this.landRouteTypeId = landRouteTypeId;

        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(landRouteTypeId);
        this.titleLbl.text = landRouteTypeId.ToName();

        if (GameUI.instance.constructionPanelUI.areHotkeysDisabled)
        {
            this.hotkeyLbl.text = "";
        }
        else
        {
            if (landRouteTypeId.IsPath())
                this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildPaths].ToName()}]";
            else if (landRouteTypeId.IsRoad())
                this.hotkeyLbl.text = $"[{HotKeys.hotkeyDict[HotKeyID.ConstructionBuildRoads].ToName()}]";
            else this.hotkeyLbl.text = "";
        }

        this.ageLockedLbl.text = "";

        this.Init(toggleGroup);
    }

    public void Init(RoadBridgeID roadBridgeId, ToggleGroup toggleGroup)
    {
        this.Reset();

        this.roadBridgeTypeId = roadBridgeId;

        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(roadBridgeId);
        this.titleLbl.text = roadBridgeId.ToName();
        this.hotkeyLbl.text = "";

        this.Init(toggleGroup);
    }

    public void Init(TrackID trackId, ToggleGroup toggleGroup)
    {
        this.Reset();

        this.trackId = trackId;

        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(trackId);
        // The title comes from a fixed translation key rather than from the track id, so every
        // track icon shows the same title.
        this.titleLbl.text = LocalizationManager.GetTranslation("TrackConstructionMode");
        this.hotkeyLbl.text = "";

        this.Init(toggleGroup);
    }

    public void Init(StructureID structureId, ToggleGroup toggleGroup)
    {
        this.Reset();

        this.structureId = structureId;

        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(structureId);
        this.titleLbl.text = structureId.ToName();
        this.hotkeyLbl.text = "";

        this.Init(toggleGroup);
    }

    public void Init(TunnelID tunnelID, ToggleGroup toggleGroup)
    {
        this.Reset();

        this.tunnelId = tunnelID;

        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(tunnelID);
        this.titleLbl.text = tunnelID.ToName();
        this.hotkeyLbl.text = "";

        this.Init(toggleGroup);
    }

    /// <summary>
    /// Shared tail of every public Init: joins the group, turns the toggle off without raising its
    /// change event, and re-enables interaction.
    /// </summary>
    void Init(ToggleGroup toggleGroup)
    {
        this.mainTgl.group = toggleGroup;
        this.mainTgl.SetIsOnWithoutNotify(false);
        this.mainTgl.interactable = true;
    }

    /// <summary>
    /// Sets every id to its none value so that GetEntityInfo, RefreshLocked and RefreshNotification
    /// react only to the id assigned afterwards.
    /// </summary>
    void Reset()
    {
        this.buildingTypeId = BuildingID.None;
        this.landRouteTypeId = LandRouteID._None;
        this.roadBridgeTypeId = RoadBridgeID._None;
        this.structureId = StructureID.None;
        this.trackId = TrackID._NONE;
        this.tunnelId = TunnelID._None;
    }

    /// <summary>
    /// State is refreshed before base.Activate so the item is current as it becomes active.
    /// </summary>
    public override void Activate()
    {
        RefreshNotification();
        RefreshLocked();
        Refresh();

        base.Activate();
    }

    public override void Deactivate()
    {
        // Hands any child building icon back to the pool before this item's ids are reset.
        if (buildingIconUI != null)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(buildingIconUI);

        this.Reset();

        this.onClick = null;
        this.mainTgl.SetIsOnWithoutNotify(false);
        this.newlyValidNotificationGrp.SetActive(false);

        base.Deactivate();
    }

    public void RefreshNotification()
    {
        // The badge shows only while the panel's newlyUnlockedValidBuildingAges has an entry for
        // this building type; non-building icons look up BuildingID.None.
        this.newlyValidNotificationGrp.SetActive(GameUI.instance.constructionPanelUI.newlyUnlockedValidBuildingAges.ContainsKey(this.buildingTypeId));
    }

    public void RefreshLocked()
    {
        // Starts as unlocked, so an icon with no id set, or a structure other than One_Way_Sign,
        // stays unlocked.
        this.isUnlocked = true;

        if (this.buildingTypeId != BuildingID.None)
        {
            // Buildings defer to the player's placement check; its out reason is discarded and the
            // age-locked label is left unchanged.
            this.isUnlocked = Player.me.CanPlaceBuilding(this.buildingTypeId, out _);
        }
        else if (landRouteTypeId != LandRouteID._None)
        {
            this.isUnlocked = true;
            this.ageLockedLbl.text = "";
        }
        else if (roadBridgeTypeId != RoadBridgeID._None)
        {
            this.isUnlocked = Player.me.CanPlaceRoadBridge(roadBridgeTypeId);
            this.ageLockedLbl.text = "";
        }
        else if (trackId != TrackID._NONE)
        {
            // Tracks, tunnels and the one-way sign share the same gate: the STEAM_ENGINE_1 tech.
            this.isUnlocked = Player.me.HasResearchedTech(TechID.STEAM_ENGINE_1);
            this.ageLockedLbl.text = "";
        }
        else if (tunnelId != TunnelID._None)
        {
            this.isUnlocked = Player.me.HasResearchedTech(TechID.STEAM_ENGINE_1);
            this.ageLockedLbl.text = "";
        }
        else if (structureId == StructureID.One_Way_Sign)
        {
            this.isUnlocked = Player.me.HasResearchedTech(TechID.STEAM_ENGINE_1);
            this.ageLockedLbl.text = "";
        }

        // Unlocked items show everything in white. Locked ones use the unproduced colours and a
        // grey age label, show the age-locked group and hide the icon image.
        this.ageLockedLbl.color = this.isUnlocked ? Color.white : Color.grey;
        this.backgroundImg.color = this.isUnlocked ? Color.white : this.backgroundUnproducedCol;
        this.titleLbl.color = this.isUnlocked ? Color.white : titleUnproducedCol;
        this.iconImg.color = this.isUnlocked ? Color.white : this.iconUnproducedCol;

        this.ageLockedGrp.SetActive(!this.isUnlocked);
        this.iconImg.gameObject.SetActive(this.isUnlocked);
    }

    public void Refresh()
    {
    }

    public void Prompt()
    {
        // Both methods need an Animator on the same GameObject; Unprompt sets the Normal bool and
        // leaves Prompt as it was.
        GetComponent<Animator>().SetBool("Prompt", true);
    }

    public void Unprompt()
    {
        GetComponent<Animator>().SetBool("Normal", true);
    }

    /// <summary>
    /// Handles the toggle's value change. Turning off, or having no listener, does nothing; turning
    /// on raises onClick, stops the prompt animation and refreshes the badge.
    /// </summary>
    public void Toggle(bool isOn)
    {
        if (!isOn || onClick == null)
            return;

        if (onClick != null)
            onClick(this);

        Unprompt();
        RefreshNotification();
    }
}
