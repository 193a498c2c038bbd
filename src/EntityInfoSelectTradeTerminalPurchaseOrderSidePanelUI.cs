/*
 * Lets the player pick one or more buyable goods, choose an order type and an amount, and submit
 * purchase orders for a trade terminal. Open subscribes to the terminal's purchase-order event,
 * clears the selection, builds one pooled row per eligible item and fills the labels. Row clicks
 * toggle items in a shared selection set, and the amount and type buttons adjust the shared
 * settings. Every change ends in Refresh, which rewrites the labels. ClickConfirm records one
 * command per selected item, then resets the selection and rebuilds the list. Close unsubscribes,
 * stops any hold-to-repeat coroutine and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityInfoSelectTradeTerminalPurchaseOrderSidePanelUI : DraggablePanel
{
    public Transform rowHolder;

    public TextMeshProUGUI itemNameLbl;
    public TextMeshProUGUI currentTypeLbl;
    public TextMeshProUGUI currentAmountLbl;
    public Button confirmBtn;

    /// <summary>
    /// The terminal being edited; while it is set, its onPurchaseOrdersChanged event is subscribed,
    /// and both Open and Close unsubscribe before the reference is replaced or dropped.
    /// </summary>
    BuildingTradeTerminalData buildingTradeTerminalData;

    /// <summary>
    /// +1, -1 or 0; UpdatePressingCo reads it every frame, so setting it to 0 makes a still-running
    /// loop add nothing.
    /// </summary>
    int pressingDirection;

    /// <summary>
    /// Runs on CoreManager.instance rather than on this panel, so deactivating the panel does not
    /// stop it; Close and StopPressChange stop it explicitly.
    /// </summary>
    Coroutine pressingCoroutine;

    List<EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI> itemRows = new List<EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI>();

    /// <summary>
    /// Kept in 0..200 by ChangeAmount; 0 is displayed as the localized any-amount text.
    /// </summary>
    int currentAmount = 1;
    BuildingTradeTerminalPurchaseOrder.Type currentType = BuildingTradeTerminalPurchaseOrder.Type.RECURRING;

    /// <summary>
    /// Survives DrawItems, so rows rebuilt after an event get their toggle back; it is emptied only
    /// by Open and ClickConfirm.
    /// </summary>
    HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);

    StringBuilder nameBld = new StringBuilder();

    public void Open(BuildingTradeTerminalData buildingTradeTerminalData)
    {
        // Detach from the previous terminal first, or its order changes would keep redrawing this
        // panel after switching.
        if (this.buildingTradeTerminalData != null)
        {
            this.buildingTradeTerminalData.onPurchaseOrdersChanged -= BuildingTradeTerminalData_onPurchaseOrdersChanged;
            this.buildingTradeTerminalData = null;
        }
        this.buildingTradeTerminalData = buildingTradeTerminalData;
        buildingTradeTerminalData.onPurchaseOrdersChanged += BuildingTradeTerminalData_onPurchaseOrdersChanged;

        // Cleared before DrawItems so no row is redrawn as toggled from the previous terminal's
        // selection.
        selectedItemTypeIdHash.Clear();
        DrawItems();

        Refresh();

        gameObject.SetActive(true);
    }

    void BuildingTradeTerminalData_onPurchaseOrdersChanged(BuildingTradeTerminalPurchaseOrder obj)
    {
        // Any order change rebuilds the rows, so an item that just received a purchase order is
        // redrawn as disabled.
        DrawItems();
    }

    public override void Close()
    {
        if (buildingTradeTerminalData != null)
        {
            buildingTradeTerminalData.onPurchaseOrdersChanged -= BuildingTradeTerminalData_onPurchaseOrdersChanged;
            buildingTradeTerminalData = null;
        }

        // Zeroing the direction before stopping keeps a coroutine that is still running from
        // changing the amount again.
        pressingDirection = 0;
        if (pressingCoroutine != null)
        {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }

        pressingCoroutine = null;

        gameObject.SetActive(false);
    }

    void ClearItems()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI>();
        itemRows.Clear();
    }

    void DrawItems()
    {
        ClearItems();

        foreach (ItemID itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes())
        {
            if (Game.instance.marketData.itemDict.TryGetValue(itemTypeId, out MarketItemData itemRule))
            {
                // Only goods the market lists as Buy_Only or Buy_Sell get a row; goods missing
                // from the market dictionary are skipped.
                if (itemRule.availabilityType == MarketItemInfo.AvailabilityType.Buy_Only
                    || itemRule.availabilityType == MarketItemInfo.AvailabilityType.Buy_Sell)
                {
                    EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance
                        .Get<EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI>();
                    // The row is enabled only while the terminal has no purchase order for this
                    // item.
                    row.Init(this, itemTypeId, itemRule.availabilityType, !buildingTradeTerminalData.HasPurchaseOrder(itemTypeId));
                    // Restores the highlight of items that were selected before the redraw.
                    if (selectedItemTypeIdHash.Contains(itemTypeId))
                    {
                        row.SetToggled(true);
                    }
                    row.Activate(rowHolder, true);
                    itemRows.Add(row);
                }
            }
        }
    }

    void Refresh()
    {
        // Names are joined in the codex list's order, not the hash set's order; if the codex lists
        // A before B, selecting B and then A gives "A, B".
        nameBld.Clear();
        foreach (ItemID itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes())
        {
            if (selectedItemTypeIdHash.Contains(itemTypeId))
            {
                if (nameBld.Length != 0)
                {
                    nameBld.Append(", ");
                }
                nameBld.Append(itemTypeId.ToName());
            }
        }

        itemNameLbl.text = nameBld.Length > 0 ? nameBld.ToString() : I2.Loc.ScriptLocalization.EntityInfoSelectResources;
        currentTypeLbl.text = Lexicon.GetName(currentType);
        currentAmountLbl.text = currentAmount == 0 ? I2.Loc.ScriptLocalization.AnyAmount.ToUpper() : currentAmount.ToString();
        // Confirm works only while at least one item is selected.
        confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
    }

    void ChangeAmount(int change)
    {
        currentAmount += change;
        // Clamp to 0..200: 195 + 10 (Shift held) gives 200, and 1 - 10 gives 0.
        if (currentAmount < 0)
        {
            currentAmount = 0;
        }
        if (currentAmount > 200)
        {
            currentAmount = 200;
        }

        Refresh();
    }

    void ChangeType(int change)
    {
        // The type index wraps over 0..typeMax: from 1, +1 gives 2 and wraps to 0; from 0, -1
        // gives -1 and wraps to 1.
        const int typeMax = 1;
        int typeInt = (int)currentType;
        typeInt += change;
        if (typeInt < 0)
        {
            typeInt = typeMax;
        }
        if (typeInt > typeMax)
        {
            typeInt = 0;
        }
        currentType = (BuildingTradeTerminalPurchaseOrder.Type)typeInt;
        // A recurring order is not left at amount 0; it is raised to 1.
        if (currentType == BuildingTradeTerminalPurchaseOrder.Type.RECURRING && currentAmount == 0)
        {
            currentAmount = 1;
        }
        Refresh();
    }

    public void OnRowClicked(EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI rowUI)
    {
        if (selectedItemTypeIdHash.Contains(rowUI.itemTypeId))
        {
            selectedItemTypeIdHash.Remove(rowUI.itemTypeId);
            rowUI.SetToggled(false);
        }
        else
        {
            selectedItemTypeIdHash.Add(rowUI.itemTypeId);
            rowUI.SetToggled(true);
        }
        Refresh();
    }

    void StartPressChange(int direction)
    {
        pressingDirection = direction;
        // Holding either Shift key makes each step 10 instead of 1.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            ChangeAmount(direction * 10);
        }
        else
        {
            ChangeAmount(direction);
        }

        // Any earlier loop is stopped so that two repeat loops never stack.
        if (pressingCoroutine != null)
        {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }

        pressingCoroutine = CoreManager.instance.StartCoroutine(UpdatePressingCo());
    }

    void StopPressChange()
    {
        pressingDirection = 0;
        if (pressingCoroutine != null)
        {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }

        pressingCoroutine = null;
    }

    IEnumerator UpdatePressingCo()
    {
        // The half-second delay makes a short click change the amount only once, through the
        // immediate step in StartPressChange; after that the loop adds one step every frame until
        // it is stopped.
        yield return new WaitForSeconds(0.5f);
        while (true)
        {
            ChangeAmount(pressingDirection * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1));
            yield return null;
        }
    }

    public void OnMouseDownChangeAmountUp()
    {
        StartPressChange(1);
    }

    public void OnMouseUpChangeAmountUp()
    {
        StopPressChange();
    }

    public void OnMouseDownChangeAmountDown()
    {
        StartPressChange(-1);
    }

    public void OnMouseUpChangeAmountDown()
    {
        StopPressChange();
    }

    public void ClickClose()
    {
        Close();
    }

    public void ClickIncType()
    {
        ChangeType(1);
    }

    public void ClickDecType()
    {
        ChangeType(-1);
    }

    public void ClickConfirm()
    {
        // Each selected item becomes its own command, and all of them share the current type and
        // amount.
        foreach (ItemID itemTypeId in selectedItemTypeIdHash)
        {
            Game.instance.RecordUserCommand(new AddTradeTerminalPurchaseOrderUserCommand(
                buildingTradeTerminalData.building,
                currentType,
                itemTypeId,
                currentAmount), Player.me);
        }

        // Redrawing after clearing lets items that just received orders show as disabled once the
        // terminal raises its change event.
        selectedItemTypeIdHash.Clear();
        DrawItems();
        Refresh();
    }
}
