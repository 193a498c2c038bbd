/*
 * Side panel for adding resource exchange requests to a building: the player toggles one or more
 * resources, picks a request type and an amount, then confirms. Open subscribes to the building's
 * onRequestsChanged so the rows are redrawn whenever requests change, and Close or a later Open
 * removes that handler. Selected resources live in selectedItemTypeIdHash, which survives redraws,
 * so each rebuilt row is re-toggled from it. Confirm records one user command per selected
 * resource and then clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectResourceExchangeRequestSidePanelUI : DraggablePanel {
    private List<EntityInfoSelectResourceExchangeRequestSidePanelRowUI> itemRows = new List<EntityInfoSelectResourceExchangeRequestSidePanelRowUI>();
    public Transform rowHolder;
    [Space]
    public TextMeshProUGUI itemNameLbl;
    [Space]
    public TextMeshProUGUI currentTypeLbl;
    public TextMeshProUGUI currentAmountLbl;
    [Space]
    public Button confirmBtn;

    /// <summary>
    /// Zero is shown as "any amount"; ChangeAmount keeps the value between 0 and 200.
    /// </summary>
    private int currentAmount = 1;
    private BuildingResourceExchangeRequest.Type currentType = BuildingResourceExchangeRequest.Type.RECURRING;
    private HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);
    private StringBuilder nameBld = new();
    private BuildingResourceExchangeData resourceExchangeData;
    
    public void Open(BuildingResourceExchangeData resourceExchangeData){
        // Removes the handler from any previously shown data first, so reopening for another
        // building does not leave the panel listening to the old data.
        if (this.resourceExchangeData != null){
            this.resourceExchangeData.onRequestsChanged -= BuildingResourceExchangeData_onRequestsChanged;
            this.resourceExchangeData = null;
        }

        this.resourceExchangeData = resourceExchangeData;
        this.resourceExchangeData.onRequestsChanged += BuildingResourceExchangeData_onRequestsChanged;
        selectedItemTypeIdHash.Clear();
        DrawItems();
        Refresh();
        gameObject.SetActive(true);
    }

    private void BuildingResourceExchangeData_onRequestsChanged(BuildingResourceExchangeRequest request){
        DrawItems();
    }

    public override void Close(){
        if (resourceExchangeData != null){
            resourceExchangeData.onRequestsChanged -= BuildingResourceExchangeData_onRequestsChanged;
            resourceExchangeData = null;
        }
        gameObject.SetActive(false);
    }

    private void ClearItems(){
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectResourceExchangeRequestSidePanelRowUI>();
        itemRows.Clear();
    }
    
    private void DrawItems(){
        ClearItems();
        foreach (ResourceInfo itemTypeInfo in Game.instance.codex.GetAlphabeticalResources()){
            EntityInfoSelectResourceExchangeRequestSidePanelRowUI itemRow = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectResourceExchangeRequestSidePanelRowUI>();
            // A resource that already has a request on this building gets a non-interactable row.
            itemRow.Init(this, itemTypeInfo.typeId, !resourceExchangeData.HasRequest(itemTypeInfo.typeId));
            if (selectedItemTypeIdHash.Contains(itemTypeInfo.typeId)){
                itemRow.SetToggled(true);
            }
            itemRow.Activate(rowHolder);
            itemRows.Add(itemRow);
        }
    }

    private void Refresh(){
        nameBld.Clear();
        foreach (ItemID itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes()){
            if (selectedItemTypeIdHash.Contains(itemTypeId)){
                // Joins the selected names with ", " in the codex's alphabetical order, so two
                // selections A and B show as "A, B". With nothing selected, the label falls back
                // to a translated prompt.
                if (nameBld.Length > 0){
                    nameBld.Append(", ");
                }
                nameBld.Append(itemTypeId.ToName());
            }
        }
        itemNameLbl.text = nameBld.Length > 0 ? nameBld.ToString() : "EntityInfoSelectResources".Translate();
        currentTypeLbl.text = Lexicon.GetName(currentType);
        currentAmountLbl.text = currentAmount == 0 ? "AnyAmount".Translate().ToUpper() : currentAmount.ToString();
        confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
    }

    private void ChangeAmount(int change){
        currentAmount += change;
        // Example: 195 plus a shift step of 10 gives 205, which is clamped to 200; 5 minus 10
        // gives -5, which becomes 0.
        if (currentAmount < 0){
            currentAmount = 0;
        }
        if (currentAmount > 200){
            currentAmount = 200;
        }
        Refresh();
    }

    private void ChangeType(int change){
        // Type wraps around between 0 and RECURRING, which is assumed to be the last enum value.
        int maxType = (int) BuildingResourceExchangeRequest.Type.RECURRING;
        int newType = (int)currentType;
        newType += change;
        // Example: stepping up from RECURRING wraps to value 0, and stepping down from 0 wraps to
        // RECURRING.
        if (newType < 0){
            newType = maxType;
        }else if (newType > maxType){
            newType = 0;
        }
        
        currentType = (BuildingResourceExchangeRequest.Type)newType;
        
        // Switching to RECURRING while the amount is "any amount" raises it to 1.
        if (currentType == BuildingResourceExchangeRequest.Type.RECURRING && currentAmount == 0){
            currentAmount = 1;
        }
        
        Refresh();
    }

    public void OnRowClicked(EntityInfoSelectResourceExchangeRequestSidePanelRowUI rowUI){
        if (selectedItemTypeIdHash.Contains(rowUI.itemTypeId)){
            selectedItemTypeIdHash.Remove(rowUI.itemTypeId);
            rowUI.SetToggled(false);
        }else{
            selectedItemTypeIdHash.Add(rowUI.itemTypeId);
            rowUI.SetToggled(true);
        }
        Refresh();
    }
    
    public void ClickClose(){
        Close();
    }

    public void ClickIncType(){
        ChangeType(1);
    }
    
    public void ClickDecType(){
        ChangeType(-1);
    }

    public void ClickConfirm(){
        foreach (ItemID itemTypeId in selectedItemTypeIdHash){
            // Each selected resource gets its own command with the same type and amount; both
            // values are kept for the next batch.
            Game.instance.RecordUserCommand(new AddResourceExchangeRequestUserCommand(resourceExchangeData.building, currentType, itemTypeId, currentAmount), Player.me);
        }
        // Clearing the selection before DrawItems makes the rebuilt rows come back unselected.
        selectedItemTypeIdHash.Clear();
        DrawItems();
        Refresh();
    }

    public void ClickIncAmount(){
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
            ChangeAmount(10);
        }else{
            ChangeAmount(1);
        }
    }
    
    public void ClickDecAmount(){
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
            ChangeAmount(-10);
        }else{
            ChangeAmount(-1);
        }
    }
}
