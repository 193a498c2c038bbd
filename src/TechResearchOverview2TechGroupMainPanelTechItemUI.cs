/*
 * Shows one tech as a grid cell for the research panel that pools it: Init places and configures
 * it, CustomRefresh redraws the research marks from Player.me, and the toggle and pointer handlers
 * report back to the root panel. Init must come before CustomRefresh, which does nothing while
 * techTypeId is _NONE; Deactivate returns the item to that state before it goes back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tech on the research grid: its icon at its grid position, a toggle to select it and the
/// researched, researching and locked marks.
/// </summary>
public class TechResearchOverview2TechGroupMainPanelTechItemUI : AssetPoolItem {

    #region Public variables
    public RectTransform mainTfm;
    public Toggle mainTgl;
    public Image iconImg;
    public GameObject researchedGrp;
    public GameObject researchingGrp;
    public Image researchingFillImg;
    public GameObject lockedGrp;
    public GameObject unavailableGrp;
    #endregion

    public TechID techTypeId { get; private set; } = TechID._NONE;

    private TechResearchOverview2PanelUI rootPanelUI;
    private bool isLocked;

    public void Init(TechResearchOverview2PanelUI rootPanelUI, TechID techTypeId, TechID selectedTechTypeId, FloorIntVector2 gridPos, HashSet<TechID> lockedTechHash) {
        // rootPanelUI stays null until the toggle is set, so setting it raises no selection.
        this.rootPanelUI = null;
        this.techTypeId = techTypeId;
        this.isLocked = lockedTechHash != null && lockedTechHash.Contains(techTypeId);

        // Grid cells scale to panel units: gridPos (3, 2) with a gridCellSize of 100 lands at
        // (300, 200).
        mainTfm.anchoredPosition = new Vector2(gridPos.x * rootPanelUI.gridCellSize, gridPos.y * rootPanelUI.gridCellSize);
        iconImg.sprite = IconManager.instance.GetSpriteIcon(techTypeId);
        mainTgl.interactable = !isLocked;
        // A locked tech is never shown selected, even when it is the selected one.
        mainTgl.isOn = !isLocked && techTypeId == selectedTechTypeId;
        lockedGrp.SetActive(isLocked);

        this.rootPanelUI = rootPanelUI;
        CustomRefresh();
    }

    public override void Deactivate() {
        // Cleared before the toggle is turned off, so that change calls no UnselectTech on the
        // panel.
        rootPanelUI = null;
        mainTgl.isOn = false;
        techTypeId = TechID._NONE;
        base.Deactivate();
    }

    public void CustomRefresh() {
        if(techTypeId == TechID._NONE) {
            return;
        }

        bool hasResearched = Player.me.HasResearchedTech(techTypeId);
        bool isResearching = Player.me.IsResearchingTech(techTypeId);
        researchedGrp.SetActive(hasResearched);
        researchingGrp.SetActive(isResearching);
        // Unavailable is shown only when no other mark applies and the player cannot yet research
        // the tech.
        unavailableGrp.SetActive(!hasResearched && !isResearching && !isLocked && !Player.me.CanResearchTech(techTypeId));

        if(isResearching && researchingFillImg != null) {
            // Progress comes from the active project of the building researching this tech; no
            // project shows an empty fill.
            var project = Player.me.GetResearchingBuildingForTech(techTypeId).techResearchData.GetActiveResearchProject();
            researchingFillImg.fillAmount = project != null ? project.GetProgress() : 0f;
        }
    }

    /// <summary>
    /// Guarded so toggle events raised during Init or Deactivate do nothing.
    /// </summary>
    public void Toggle(bool isOn) {
        if(rootPanelUI == null) {
            return;
        }
        if(isOn) {
            rootPanelUI.SelectTech(techTypeId);
        }
        else {
            rootPanelUI.UnselectTech(techTypeId);
        }
    }

    public void PointerEnter() {
        if(rootPanelUI != null) {
            rootPanelUI.ShowTooltip(techTypeId, isLocked, this);
        }
    }

    public void PointerExit() {
        if(rootPanelUI != null) {
            rootPanelUI.HideTooltip();
        }
    }
}
