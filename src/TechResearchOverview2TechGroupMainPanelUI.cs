/*
 * Lays out one age's tech tree for a single category on the overview grid. Init sets the fuel icon
 * from the Workshop's fuel needs at the given age, stores the column index, category and selected
 * tech, and calls DrawTechs. DrawTechs collects the available techs from every research building
 * at this panel's age field, takes a pooled item per tech and a pooled line per grid line, and
 * offsets them all by the column index. The items and lines are parented under the root panel's
 * holders, so InitGame must set the root panel first. ClearTechs hands back only the items and
 * lines this group took.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TechResearchOverview2TechGroupMainPanelUI : BaseMonoBehaviour {
    #region Public variables
    public Age age;
    public Transform techItemHolderTfm;
    public Transform linesHolderTfm;
    public Image fuelIconImg;
    #endregion

    /// <summary>
    /// Same items as itemUIs, keyed by tech id, for refresh and selection.
    /// </summary>
    private Dictionary<TechID, TechResearchOverview2TechGroupMainPanelTechItemUI> techItemDict = new Dictionary<TechID, TechResearchOverview2TechGroupMainPanelTechItemUI>();
    private List<TechResearchOverview2TechGroupMainPanelTechItemUI> itemUIs = new List<TechResearchOverview2TechGroupMainPanelTechItemUI>();
    private List<TechResearchOverview2TechGroupMainPanelLineUI> lineUIs = new List<TechResearchOverview2TechGroupMainPanelLineUI>();
    private TechCategory techCategory;
    private TechID selectedTechTypeId;
    private TechResearchOverview2PanelUI rootPanelUI;
    private int index;

    /// <summary>
    /// Scratch list reused between draws and emptied after each draw.
    /// </summary>
    private List<TechInfo> availableTechs = new List<TechInfo>();

    public void InitGame(TechResearchOverview2PanelUI rootPanelUI) {
        this.rootPanelUI = rootPanelUI;
    }
    public void UnInitGame() {
        this.rootPanelUI = null;
        ClearTechs();
    }

    public void CustomRefresh() {
        foreach(var kvp in techItemDict) {
            kvp.Value.CustomRefresh();
        }
    }

    /// <summary>
    /// Only the first fuel requirement is shown, with an item id taking precedence over a category;
    /// with no requirements, or neither set, the sprite keeps its previous value. The age argument
    /// feeds only this lookup, while DrawTechs reads the age field.
    /// </summary>
    public void Init(Age age, int index, TechCategory category, TechID selectedTechTypeId, HashSet<TechID> lockedTechHash) {
        var fuelReqs = BuildingID.Workshop.ToInfo().GetAgeCompInfo<BuildingFuelConsumptionDataInfo>(age, EntityDataComponent.TypeID.Building_Fuel_Consumption).fuelRequirements;
        if(fuelReqs.Count > 0) {
            var fuelReq = fuelReqs[0];
            if(fuelReq.itemTypeId != ItemID._NONE) {
                fuelIconImg.sprite = IconManager.instance.GetSpriteIcon(fuelReq.itemTypeId);
            }
            else if(fuelReq.itemCategory != Item.Category._NONE) {
                fuelIconImg.sprite = IconManager.instance.GetSpriteIcon(fuelReq.itemCategory);
            }
        }

        this.index = index;
        this.techCategory = category;
        this.selectedTechTypeId = selectedTechTypeId;
        DrawTechs(lockedTechHash);
    }

    /// <summary>
    /// Resets each item individually so only this group's items return to the pool; the dictionary
    /// is cleared as well because it holds the same items.
    /// </summary>
    private void ClearTechs() {
        int a = itemUIs.Count;
        while(a-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<TechResearchOverview2TechGroupMainPanelTechItemUI>(itemUIs[a]);
        }
        itemUIs.Clear();
        techItemDict.Clear();
        a = lineUIs.Count;
        while(a-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<TechResearchOverview2TechGroupMainPanelLineUI>(lineUIs[a]);
        }
        lineUIs.Clear();
    }
    public void DrawTechs(HashSet<TechID> lockedTechHash) {
        ClearTechs();

        availableTechs.Clear();

        // GetAvailableTechs gets the shared list by ref once per research building; the list is
        // cleared before the loop and reset after drawing.
        var buildings = Game.instance.codex.researchBuildings;
        foreach(var b in buildings) {
            Game.instance.codex.GetAvailableTechs(techCategory, new BuildingAge(b, this.age), ref availableTechs);
        }

        foreach(var techInfo in availableTechs) {
            var itemUI = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchOverview2TechGroupMainPanelTechItemUI>();
            // Each column is 12 grid units wide with a 6-unit inset and the tree sits 12 units
            // down, so column index 2 moves a tech at grid position (1,3) to (31,-9).
            itemUI.Init(rootPanelUI, techInfo.typeId, selectedTechTypeId, new FloorIntVector2(index * 12 + 6, -12) + techInfo.gridPos, lockedTechHash);
            itemUI.Activate(rootPanelUI.techItemHolderTfm, true);
            // If the same id arrives twice, the dictionary keeps the later item while the list
            // keeps both, so ClearTechs still returns both.
            techItemDict[techInfo.typeId] = itemUI;
            itemUIs.Add(itemUI);

            if(techInfo.gridLines != null) {
                foreach(var line in techInfo.gridLines) {
                    var lineUI = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchOverview2TechGroupMainPanelLineUI>();
                    // Copies the line so the offset is applied to the copy, leaving the line
                    // stored on the TechInfo unchanged.
                    var gridLine = line;
                    gridLine.x += index * 12 + 6;
                    gridLine.y += -12;
                    lineUI.Init(gridLine);
                    lineUI.Activate(rootPanelUI.linesHolderTfm, true);
                    lineUIs.Add(lineUI);
                }
            }    
        }

        availableTechs.Clear();
    }

    /// <summary>
    /// Switches off every other item's toggle and leaves the chosen one as it is.
    /// </summary>
    public void OnSelectTech(TechID techTypeId) {
        foreach(var kvp in techItemDict) {
            if(kvp.Value.techTypeId != techTypeId) {
                kvp.Value.mainTgl.isOn = false;
            }
        }
    }

}
