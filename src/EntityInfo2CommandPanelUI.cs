/*
 * Shows a prioritise or deprioritise button for a building and records the matching user command
 * when one is clicked. For a building outside SCENARIO_A, Init refreshes the buttons, subscribes
 * to the building's onPrioritisationChanged event and the "mePrioritisedBuildingsChanged" game
 * event, and shows the panel. Otherwise it hides the panel. Clicks do not change state here. They
 * record a ChangeBuildingPrioritisationUserCommand on behalf of the building's owner, and the
 * buttons update only when one of the two subscriptions fires.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EntityInfo2CommandPanelUI : BaseMonoBehaviour
{
    /// <summary>
    /// Values passed through EntityInfo2CommandPanelButtonUI.onClick.
    /// </summary>
    public enum CommandType {
        Construction_Pause,
        Construction_Resume,
        Production_Halt,
        Production_Resume,
        Prioritisation_Toggle,
    }

    [Header("Prioritise")]
    public Button prioritiseBtn;
    public Button deprioritiseBtn;

    Entity entity;
    EntityInfo2PanelUI.Section section;

    public void Init(Entity entity, EntityInfo2PanelUI.Section section) {
        UnInit();
        this.entity = entity;
        if (entity.type == EntityInfo.Type.BUILDING && Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A) {
            RefreshPrioritise();
            ((Building) entity).onPrioritisationChanged += EntityInfo2CommandPanelUI_onPrioritisationChanged;
            GameEventAggregator.Listen(this, "mePrioritisedBuildingsChanged", RefreshPrioritise);
            gameObject.SetActive(value:true);
        } else {
            gameObject.SetActive(value:false);
        }
    }

    public void UnInit() {
        if (entity != null) {
            // Same test as Init, so the building handler is removed only where it was added.
            if (entity.type == EntityInfo.Type.BUILDING && Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A) {
                ((Building) entity).onPrioritisationChanged -= EntityInfo2CommandPanelUI_onPrioritisationChanged;
            }
        }
        // Called unconditionally; it also runs when Init never started listening.
        GameEventAggregator.StopListening(this, "mePrioritisedBuildingsChanged");
        entity = null;
    }

    void EntityInfo2CommandPanelUI_onPrioritisationChanged(bool isPrioritised) {
        RefreshPrioritise();
    }

    void RefreshPrioritise() {
        Building building = entity as Building;
        if (building == null)
            return;

        // Exactly one button is visible: deprioritise when the owner already has this building
        // prepared as prioritised, prioritise otherwise.
        bool preparePrioritisation = building.ownerData.owner.IsPreparedPrioritisedBuilding(building);
        prioritiseBtn.gameObject.SetActive(!preparePrioritisation);
        deprioritiseBtn.gameObject.SetActive(preparePrioritisation);
    }

    public void ClickPrioritise()
    {
        // Passing true requests prioritisation; ClickDeprioritise sends false for the same
        // building uid.
        Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(((Building) entity).uid, true), entity.ownerData.owner);
    }

    public void ClickDeprioritise()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(((Building) entity).uid, false), entity.ownerData.owner);
    }

    public void ClickShowPrioritiseHelp() {
        GameUI.instance.entityInfoPanel2UI.OpenHelpPanel(Lexicon.HelpType.EntityInfoPanel_BuildingPrioritisation);
    }
}
