/*
 * Lets the player select sellable goods, choose a rule type and an amount, and add selling rules
 * to a trade terminal. Open subscribes to the terminal's selling-rule and purchase-order events,
 * clears the selection, builds one pooled row per item the market lets players sell, and sets the
 * labels through ChangeType(0). Row clicks toggle items in a shared selection set, and the type
 * and amount controls change shared settings that Refresh displays. ClickConfirm records one
 * command per selected item, then clears the selection and redraws. Close removes both event
 * handlers, stops the hold-to-repeat coroutine and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class EntityInfoSelectTradeTerminalSellingRuleSidePanelUI : DraggablePanel
{
    public Transform rowHolder;

    public TextMeshProUGUI itemNameLbl;
    public TextMeshProUGUI currentTypeLbl;
    public TextMeshProUGUI currentAmountLbl;
    public Button confirmBtn;

    /// <summary>
    /// While this is set, both handlers are attached to its events; Open and Close remove them
    /// before the reference changes.
    /// </summary>
    BuildingTradeTerminalData buildingTradeTerminalData;

    int pressingDirection;

    /// <summary>
    /// Started on CoreManager.instance, so hiding this panel does not stop it; Close and
    /// StopPressChange end it explicitly.
    /// </summary>
    Coroutine pressingCoroutine;

    List<EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI> itemRows = new List<EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI>();

    BuildingTradeTerminalSellingRule.Type currentType = BuildingTradeTerminalSellingRule.Type.RECURRING;
    /// <summary>
    /// ChangeAmount keeps this in 1..999.
    /// </summary>
    int currentAmount = 1;

    /// <summary>
    /// Kept across DrawItems so rebuilt rows can be re-toggled; emptied by Open and ClickConfirm.
    /// </summary>
    HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);

    StringBuilder nameBld = new StringBuilder();

    public void Open(BuildingTradeTerminalData buildingTradeTerminalData)
    {
        if (this.buildingTradeTerminalData != null)
        {
            this.buildingTradeTerminalData.onSellingRulesChanged -= BuildingTradeTerminalData_onSellingRulesChanged;
            this.buildingTradeTerminalData.onPurchaseOrdersChanged -= BuildingTradeTerminalData_onPurchaseOrdersChanged;
        }
        this.buildingTradeTerminalData = buildingTradeTerminalData;
        buildingTradeTerminalData.onSellingRulesChanged += BuildingTradeTerminalData_onSellingRulesChanged;
        buildingTradeTerminalData.onPurchaseOrdersChanged += BuildingTradeTerminalData_onPurchaseOrdersChanged;

        selectedItemTypeIdHash.Clear();
        DrawItems();
        // ChangeType(0) keeps the current type and applies the type wrap, the 1..999 amount clamp
        // and a label refresh, so it stands in for a plain Refresh.
        ChangeType(0);

        gameObject.SetActive(true);
    }

    void BuildingTradeTerminalData_onPurchaseOrdersChanged(BuildingTradeTerminalPurchaseOrder obj)
    {
        // A purchase-order change also rebuilds every row, and each row's Init reads the current
        // market price again.
        DrawItems();
    }

    void BuildingTradeTerminalData_onSellingRulesChanged(BuildingTradeTerminalSellingRule obj)
    {
        // A new selling rule makes that item's row disabled on redraw.
        DrawItems();
    }

    public override void Close()
    {
        if (buildingTradeTerminalData != null)
        {
            buildingTradeTerminalData.onSellingRulesChanged -= BuildingTradeTerminalData_onSellingRulesChanged;
            buildingTradeTerminalData.onPurchaseOrdersChanged -= BuildingTradeTerminalData_onPurchaseOrdersChanged;
            buildingTradeTerminalData = null;
        }

        // Zeroing the direction first means a still-running loop adds nothing before it is
        // stopped.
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
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI>();
        itemRows.Clear();
    }

    void DrawItems()
    {
        ClearItems();

        foreach (ItemID itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes())
        {
            if (Game.instance.marketData.itemDict.TryGetValue(itemTypeId, out MarketItemData itemRule))
            {
                // Only Sell_Only and Buy_Sell goods get a row; goods without market data are left
                // out.
                if (itemRule.availabilityType == MarketItemInfo.AvailabilityType.Sell_Only
                    || itemRule.availabilityType == MarketItemInfo.AvailabilityType.Buy_Sell)
                {
                    EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance
                        .Get<EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI>();
                    // The row is enabled only when the terminal has no selling rule for the item;
                    // Sell_Only items also show the sell-only marker.
                    row.Init(this, itemTypeId, itemRule.availabilityType, !buildingTradeTerminalData.HasSellingRule(itemTypeId));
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
        currentAmountLbl.text = currentAmount == 0 ? I2.Loc.ScriptLocalization.MaximumShort.ToUpper() : currentAmount.ToString();
        // Confirm stays disabled until at least one item is selected.
        confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
    }

    void ChangeAmount(int change)
    {
        currentAmount += change;
        // Clamp to 1..999: 995 + 10 gives 999, and 5 - 10 gives 1.
        int minimum = 1;
        if (currentAmount < minimum)
        {
            currentAmount = minimum;
        }
        if (currentAmount > 999)
        {
            currentAmount = 999;
        }

        Refresh();
    }

    void ChangeType(int change)
    {
        // Wraps over 0..typeMax: from 1, +1 gives 0; from 0, -1 gives 1.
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
        currentType = (BuildingTradeTerminalSellingRule.Type)typeInt;
        if (currentType == BuildingTradeTerminalSellingRule.Type.RECURRING && currentAmount == 0)
        {
            currentAmount = 1;
        }
        // ChangeAmount(0) reapplies the 1..999 clamp to the current amount without changing it.
        ChangeAmount(0);
        Refresh();
    }

    public void OnRowClicked(EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI rowUI)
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
        // Either Shift key makes the first step and each repeated step 10.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            ChangeAmount(direction * 10);
        }
        else
        {
            ChangeAmount(direction);
        }

        // Stopping the previous loop keeps overlapping presses from running two loops together.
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
        // After a half-second hold the amount changes once per frame; a quick click changes it
        // only once.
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
        foreach (ItemID itemTypeId in selectedItemTypeIdHash)
        {
            // One command per selected item, each using the shared type and amount.
            Game.instance.RecordUserCommand(new AddTradeTerminalSellingRuleUserCommand(
                buildingTradeTerminalData.building,
                currentType,
                itemTypeId,
                currentAmount), Player.me);
        }

        // The rows are rebuilt with nothing toggled, and the labels fall back to their
        // empty-selection text.
        selectedItemTypeIdHash.Clear();
        DrawItems();
        Refresh();
    }
}
