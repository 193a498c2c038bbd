/*
 * A toggle tab for one info-panel section that can show two badges. The demand badge appears when
 * the building has urgent demands of one or two source types. The alert badge is driven by one of
 * three data sources: prepared forestry layers, built structures, or priority entities. Each alert
 * Init subscribes to its source's change event. Reset unsubscribes all three, hides the badges and
 * turns the toggle off, so it must run before the toggle is reused for another building. Prompt
 * and Unprompt fire Animator triggers, and switching the toggle on clears the prompt.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfo2SectionToggleUI : BaseMonoBehaviour {
    public EntityInfo2PanelUI.Section section;
    public Toggle mainTgl;
    [Header("Demands")]
    public GameObject demandAlertsGrp;
    [Header("Alert")]
    public GameObject alertGrp;

    private Building building;
    ItemDemandBase.SourceType sourceType1;
    /// <summary>
    /// None means only sourceType1 is counted by Refresh.
    /// </summary>
    ItemDemandBase.SourceType sourceType2 = ItemDemandBase.SourceType.None;
    BuildingPriorityLayersData priorityLayersData;
    BuildingPriorityEntitiesData priorityEntitiesData;
    BuildingStructuresData structuresData;

    public void Init(Building building, ItemDemandBase.SourceType sourceType1, ItemDemandBase.SourceType sourceType2 = ItemDemandBase.SourceType.None) {
        this.building = building;
        this.sourceType1 = sourceType1;
        this.sourceType2 = sourceType2;
        Refresh();
    }

    public void InitForestryAlert(BuildingPriorityLayersData priorityLayersData) {
        // Without an alert group nothing is stored or subscribed, so Reset has nothing to undo.
        if (alertGrp == null) {
            return;
        }

        if(priorityLayersData == null) {
            alertGrp.gameObject.SetActive(false);
            return;
        }

        this.priorityLayersData = priorityLayersData;
        priorityLayersData.onChangeLayers += PriorityLayersData_onChangeLayers;
        // The alert shows only while no layers are prepared.
        RefreshForestryAlert(priorityLayersData.GetPreparedLayers().Count);
    }

    void PriorityLayersData_onChangeLayers() {
        RefreshForestryAlert(priorityLayersData.GetPreparedLayers().Count);
    }

    void RefreshForestryAlert(int count) {
        alertGrp.gameObject.SetActive(count == 0);
    }






    public void InitStructuresAlert(BuildingStructuresData structuresData) {
        if(alertGrp == null) {
            return;
        }

        // With two or more structures the alert is hidden and no handler is subscribed, so it
        // stays hidden until the next init.
        if(structuresData == null || structuresData.structures.Count >= 2) {
            alertGrp.gameObject.SetActive(false);
            return;
        }

        this.structuresData = structuresData;
        structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        // Runs the handler once so the alert matches the current count before any change event
        // arrives.
        StructuresData_onStructuresChanged();
    }

    void StructuresData_onStructuresChanged() {
        RefreshSheepFarmAlert(structuresData.structures.Count);
    }

    void RefreshSheepFarmAlert(int count) {
        alertGrp.gameObject.SetActive(count < 2);
    }






    public void InitChurchAlert(BuildingPriorityEntitiesData priorityEntitiesData) {
        if (alertGrp == null) {
            return;
        }

        // If priority entities already exist, the alert is hidden and nothing is subscribed.
        if (priorityEntitiesData == null || priorityEntitiesData.priorityEntities.Count > 0) {
            alertGrp.gameObject.SetActive(false);
            return;
        }

        this.priorityEntitiesData = priorityEntitiesData;
        priorityEntitiesData.onChangeEntities += PriorityEntitiesData_onEntitiesChanged;
        // The handler ignores its argument and reads the list count itself, so 0 is only a
        // placeholder for the first refresh.
        PriorityEntitiesData_onEntitiesChanged(0);
    }

    void PriorityEntitiesData_onEntitiesChanged(int change) {
        RefreshPriorityEntitiesAlert(priorityEntitiesData.priorityEntities.Count);
    }

    void RefreshPriorityEntitiesAlert(int count) {
        alertGrp.gameObject.SetActive(count == 0);
    }

    /// <summary>
    /// Needs the building set by Init; two source types add up, for example 2 + 1 = 3 urgent
    /// demands shows the badge.
    /// </summary>
    public void Refresh() {
        int count = building.GetUrgentDemandCount(sourceType1);
        if (sourceType2 != ItemDemandBase.SourceType.None) {
            count += building.GetUrgentDemandCount(sourceType2);
        }
        demandAlertsGrp.SetActive(count > 0);
    }

    /// <summary>
    /// Unsubscribing here keeps the data objects from calling back into a toggle that is hidden or
    /// later bound to a different building.
    /// </summary>
    public void Reset() {
        if (demandAlertsGrp != null) {
            demandAlertsGrp.SetActive(false);
        }

        if (alertGrp != null) {
            alertGrp.SetActive(false);
        }

        gameObject.SetActive(false);

        if (priorityLayersData != null) {
            priorityLayersData.onChangeLayers -= PriorityLayersData_onChangeLayers;
        }
        priorityLayersData = null;

        if (priorityEntitiesData != null) {
            priorityEntitiesData.onChangeEntities -= PriorityEntitiesData_onEntitiesChanged;
        }
        priorityEntitiesData = null;

        if (structuresData != null) {
            structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        }
        structuresData = null;

        building = null;
        mainTgl.isOn = false;
    }

    public void Prompt() {
        if (GetComponent<Animator>() != null) {
            GetComponent<Animator>().SetTrigger("Prompt");
        }
    }

    public void Unprompt() {
        if (GetComponent<Animator>() != null) {
            GetComponent<Animator>().SetTrigger("Normal");
        }
    }

    /// <summary>
    /// Only switching on matters; switching off leaves the animator state alone.
    /// </summary>
    public void OnToggleChanged(bool isOn) {
        if (isOn) {
            Unprompt();
        }
    }
}
