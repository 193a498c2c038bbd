/*
 * Side panel for choosing an attack target among the buildings in range of a military source
 * building, either by row click or by clicking the building in the world. Open draws one pooled
 * row per building in range, puts input into SELECT_ENTITY limited to those buildings, and then
 * subscribes to input events; Close reverses these steps. A choice goes to the attack sub-panel of
 * the entity info panel, and the rows then refresh against the source's current target.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class EntityInfoSelectMilitaryTargetSidePanelUI : DraggablePanel
{
    private List<Building> availableTargetBuildings = new List<Building>();
    private List<EntityInfoSelectMilitaryTargetSidePanelRowUI> targetBuildingRows = new List<EntityInfoSelectMilitaryTargetSidePanelRowUI>();

    public Transform rowHolder;

    private Building sourceBuilding;
    private List<Entity> selectableEntities = new List<Entity>();

    private bool isOn;

    public void Open(Building sourceBuilding)
    {
        this.sourceBuilding = sourceBuilding;
        // A researched tech only triggers a Refresh of row states, not a rebuild of the rows.
        GameEventAggregator.Listen(this, "meResearchedTech", Refresh);
        DrawTargetBuildings();
        Refresh();
        gameObject.SetActive(true);

        // Subscribed after DrawTargetBuildings has switched to SELECT_ENTITY, so that switch
        // cannot reach InputManager_onInputModeUpdated and close the panel.
        InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged += InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected += InputSelectEntityState_onEntitySelected;

        isOn = true;
    }

    public override void Close()
    {
        GameEventAggregator.StopListening(this, "meResearchedTech");
        this.sourceBuilding = null;
        gameObject.SetActive(false);
        InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged -= InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected -= InputSelectEntityState_onEntitySelected;

        // isOn keeps a Close without a prior Open from touching the mode, and the mode is left
        // alone if something else has already changed it.
        if (isOn)
        {
            if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY)
            {
                InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
            }
        }

        isOn = false;
    }

    /// <summary>
    /// Only entities that have a row act; a click on anything else in the world is ignored.
    /// </summary>
    private void InputSelectEntityState_onEntitySelected(Entity entity)
    {
        int c4 = this.targetBuildingRows.Count;
        while (c4-- > 0)
        {
            EntityInfoSelectMilitaryTargetSidePanelRowUI r = targetBuildingRows[c4];
            if (r.targetBuilding == entity)
            {
                this.OnSelect(r.targetBuilding);
                return;
            }
        }
    }

    private void InputSelectEntityState_onEntityHoverChanged(Entity entity, bool isOn)
    {
    }

    /// <summary>
    /// Any later mode change closes the panel.
    /// </summary>
    private void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode)
    {
        this.Close();
    }

    private void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectMilitaryTargetSidePanelRowUI>();

        this.targetBuildingRows.Clear();
    }

    private void DrawTargetBuildings()
    {
        this.ClearRows();
        
        this.selectableEntities.Clear();
        int c = sourceBuilding.militaryData.allBuildingsInRange.Count;
        for (int i = 0; i < c; i++)
        {
            Building b = sourceBuilding.militaryData.allBuildingsInRange[i];
            EntityInfoSelectMilitaryTargetSidePanelRowUI row =
                ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectMilitaryTargetSidePanelRowUI>();
            row.Init(this, this.sourceBuilding, b);
            row.Activate(this.rowHolder);
            this.targetBuildingRows.Add(row);
            selectableEntities.Add(b);
        }
        
        // World selection is limited to the same buildings that have rows.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        (InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(this.selectableEntities);
    }

    private void Refresh()
    {
        int c = this.targetBuildingRows.Count;
        for (int i = 0; i < c; i++)
        {
            EntityInfoSelectMilitaryTargetSidePanelRowUI row = this.targetBuildingRows[i];
            row.Refresh();
        }
    }

    /// <summary>
    /// Refreshes afterwards so that each row re-reads the source's current target after the
    /// selection.
    /// </summary>
    private void OnSelect(Building targetBuilding)
    {
        GameUI.instance.entityInfoPanel2UI.militaryUI.subPanelAttackUI.SelectTargetBuilding(targetBuilding);
        Refresh();
    }

    public void OnRowClicked(EntityInfoSelectMilitaryTargetSidePanelRowUI rowUI)
    {
        this.OnSelect(rowUI.targetBuilding);
    }

    public void ClickClose()
    {
        this.Close();
    }
}
