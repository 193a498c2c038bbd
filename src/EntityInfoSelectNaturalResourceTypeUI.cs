/*
 * Lets the player choose which natural resource a building collects, with one pooled row for each
 * codex natural resource, shown in a fixed display order. Open stores the building, subscribes to
 * the "meResearchedTech" event and builds the rows. After that, each research event refreshes the
 * rows in place. Clicking a row records a ChangeResourceCollectorNaturalResourceTypeUserCommand
 * for the building and closes the panel, showing a warning dialog first when the building's
 * outgoing storage is full. Close unsubscribes and drops the building reference.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EntityInfoSelectNaturalResourceTypeUI : DraggablePanel {
    public Transform rowHolder;

    private List<EntityInfoSelectNaturalResourceTypeRowUI> naturalResourceRows = new();
    private List<NaturalResourceID> sortedNaturalResources = new();
    private Building building;
    /// <summary>
    /// Display order for the known resources. IDs missing from this table are appended at the next
    /// free index when rows are drawn, and they stay in the table for later opens.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceTypeIdSortOrderDict = new(NaturalResourceIDComparer.instance){
        { NaturalResourceID.STONE, 0 },
        { NaturalResourceID.IRON_ORE, 1 },
        { NaturalResourceID.COAL, 2 },
        { NaturalResourceID.CLAY, 3 },
        { NaturalResourceID.SALT, 4 },
        { NaturalResourceID.QUARTZ, 5 },
        { NaturalResourceID.GOLD, 6 },
    };
    
    public void Open(Building building){
        // Set before drawing because each row is initialised with this building.
        this.building = building;
        GameEventAggregator.Listen(this, "meResearchedTech", Refresh);
        DrawNaturalResources();
        Refresh();
        gameObject.SetActive(true);
    }

    public override void Close(){
        GameEventAggregator.StopListening(this, "meResearchedTech");
        this.building = null;
        gameObject.SetActive(false);
    }

    private void ClearRows(){
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectNaturalResourceTypeRowUI>();
        naturalResourceRows.Clear();
    }

    private void DrawNaturalResources(){
        ClearRows();
        sortedNaturalResources.Clear();
        foreach (NaturalResourceInfo typeInfo in Game.instance.codex.GetNaturalResources()){
            sortedNaturalResources.Add(typeInfo.typeId);
            // Example: with the seven entries above, the first unlisted ID gets 7 and the next
            // gets 8, so unknown resources sort after the listed ones, in the order the codex
            // returns them.
            if (!naturalResourceTypeIdSortOrderDict.ContainsKey(typeInfo.typeId)){
                naturalResourceTypeIdSortOrderDict.Add(typeInfo.typeId, naturalResourceTypeIdSortOrderDict.Count);
            }
        }

        // Sorts ascending by order value, so STONE comes first and IRON_ORE second.
        sortedNaturalResources.Sort((n1, n2)=> naturalResourceTypeIdSortOrderDict[n1] <= naturalResourceTypeIdSortOrderDict[n2] ? -1 : 1);
        foreach (NaturalResourceID type in sortedNaturalResources){
            EntityInfoSelectNaturalResourceTypeRowUI naturalResourceTypeRow = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectNaturalResourceTypeRowUI>();
            naturalResourceTypeRow.Init(this, building, type);
            naturalResourceTypeRow.Activate(rowHolder);
            naturalResourceRows.Add(naturalResourceTypeRow);
        }
    }

    private void Refresh(){
        int count = naturalResourceRows.Count;
        while (count-- > 0){
            naturalResourceRows[count].Refresh();
        }
    }

    private void Confirm(NaturalResourceID naturalResourceTypeId){
        Game.instance.RecordUserCommand(new ChangeResourceCollectorNaturalResourceTypeUserCommand(building, naturalResourceTypeId), Player.me);
        Close();
    }

    public void OnRowClicked(EntityInfoSelectNaturalResourceTypeRowUI rowUI){
        // When outgoing storage is full, the command moves into the alert's callback, so the
        // choice is recorded only if that callback runs; otherwise it is recorded at once.
        if (building.outgoingStorageData.IsFull()){
            GameUI.instance.alertPanelUI.Init(ReusableData.FormatString("{0} has a full outgoing reource stack so it will not be able to mine {1} until a space opens up.\n\nEither create demand for the resource or build a storage yard to hold the resources.", building.GetName(), CustomEnumExt.ToName(rowUI.naturalResourceTypeId)), ()=>{
                Confirm(rowUI.naturalResourceTypeId);
            });
        }else{
            Confirm(rowUI.naturalResourceTypeId);
        }
    }
    
    public void ClickClose(){
        Close();
    }
}
