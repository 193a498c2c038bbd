/*
 * Lets the player pick goods named by the scenario's supply-task victory conditions, choose a rule
 * type and an amount, and add supply rules to a trade terminal. Open subscribes to the terminal's
 * supply-rule event, clears the selection, gathers the goods from those victory conditions into
 * rows and sets the labels through ChangeType(0). Row clicks toggle a shared selection set, and
 * the type and amount controls update shared settings that Refresh displays. ClickConfirm records
 * one command per selected item and redraws. Close detaches the handler, stops the repeat
 * coroutine and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class EntityInfoSelectTradeTerminalSupplyRuleSidePanelUI : DraggablePanel
{
    public Transform rowHolder;

    public TextMeshProUGUI itemNameLbl;
    public TextMeshProUGUI currentTypeLbl;
    public TextMeshProUGUI currentAmountLbl;
    public Button confirmBtn;

    BuildingTradeTerminalData buildingTradeTerminalData;

    int pressingDirection;

    /// <summary>
    /// Hosted on CoreManager.instance, so Close and StopPressChange must stop it; hiding the panel
    /// alone would not.
    /// </summary>
    Coroutine pressingCoroutine;

    List<EntityInfoSelectTradeTerminalSupplyRuleSidePanelRowUI> itemRows = new List<EntityInfoSelectTradeTerminalSupplyRuleSidePanelRowUI>();

    BuildingTradeTerminalSupplyRule.Type currentType = BuildingTradeTerminalSupplyRule.Type.RECURRING;
    int currentAmount = 1;

    /// <summary>
    /// Survives redraws so rebuilt rows can be re-toggled; emptied by Open and ClickConfirm.
    /// </summary>
    HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);
    /// <summary>
    /// Rebuilt by every DrawItems as the distinct goods from all supply-task conditions, in
    /// first-seen order.
    /// </summary>
    List<ItemID> relevantResourceIds = new List<ItemID>();

    StringBuilder nameBld = new StringBuilder();

    public void Open(BuildingTradeTerminalData buildingTradeTerminalData)
    {
        if (this.buildingTradeTerminalData != null)
        {
            this.buildingTradeTerminalData.onSupplyRulesChanged -= BuildingTradeTerminalData_onSupplyRulesChanged;
        }
        this.buildingTradeTerminalData = buildingTradeTerminalData;
        buildingTradeTerminalData.onSupplyRulesChanged += BuildingTradeTerminalData_onSupplyRulesChanged;

        selectedItemTypeIdHash.Clear();
        DrawItems();
        // ChangeType(0) leaves the type as it is but clamps the amount and refreshes the labels.
        ChangeType(0);

        gameObject.SetActive(true);
    }

    void BuildingTradeTerminalData_onSupplyRulesChanged(BuildingTradeTerminalSupplyRule obj)
    {
        // A new supply rule disables that item's row on redraw.
        DrawItems();
    }

    public override void Close()
    {
        if (buildingTradeTerminalData != null)
        {
            buildingTradeTerminalData.onSupplyRulesChanged -= BuildingTradeTerminalData_onSupplyRulesChanged;
            buildingTradeTerminalData = null;
        }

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
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectTradeTerminalSupplyRuleSidePanelRowUI>();
        itemRows.Clear();
    }

    void DrawItems()
    {
        ClearItems();

        relevantResourceIds.Clear();

        // Only Fulfil_Supply_Task conditions are read, and each one is cast to its task info to
        // get its item stacks.
        foreach (ScenarioVictoryConditionInfo condInfo in Game.instance.victoryData.victoryConditions.FindAll(
            _cond => _cond.typeId == ScenarioVictoryID.Fulfil_Supply_Task))
        {
            foreach (ItemStack itemStack in (condInfo as ScenarioVictoryFulfilSupplyTaskInfo).itemStacks)
            {
                // Duplicates are dropped: two tasks that both ask for the same item produce a
                // single row.
                if (!relevantResourceIds.Contains(itemStack.itemTypeId))
                {
                    relevantResourceIds.Add(itemStack.itemTypeId);
                }
            }
        }

        foreach (ItemID itemTypeId in relevantResourceIds)
        {
            EntityInfoSelectTradeTerminalSupplyRuleSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance
                .Get<EntityInfoSelectTradeTerminalSupplyRuleSidePanelRowUI>();
            // The row is enabled only if the terminal has no supply rule for the item yet.
            row.Init(this, itemTypeId, !buildingTradeTerminalData.HasSupplyRule(itemTypeId));
            if (selectedItemTypeIdHash.Contains(itemTypeId))
            {
                row.SetToggled(true);
            }
            row.Activate(rowHolder, true);
            itemRows.Add(row);
        }
    }

    void Refresh()
    {
        nameBld.Clear();
        // The label lists names in the codex order, not in the order of relevantResourceIds.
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
        // Confirm needs at least one selected item.
        confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
    }

    void ChangeAmount(int change)
    {
        currentAmount += change;
        int minimum = 1;
        // Clamp to 1..999: 2 - 10 gives 1, and 995 + 10 gives 999.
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
        const int typeMax = 1;
        int typeInt = (int)currentType;
        // The index wraps over 0..typeMax, so -1 becomes 1 and 2 becomes 0.
        typeInt += change;
        if (typeInt < 0)
        {
            typeInt = typeMax;
        }
        if (typeInt > typeMax)
        {
            typeInt = 0;
        }
        currentType = (BuildingTradeTerminalSupplyRule.Type)typeInt;
        if (currentType == BuildingTradeTerminalSupplyRule.Type.RECURRING && currentAmount == 0)
        {
            currentAmount = 1;
        }
        // ChangeAmount(0) only reapplies the clamp to the current amount.
        ChangeAmount(0);
        Refresh();
    }

    public void OnRowClicked(EntityInfoSelectTradeTerminalSupplyRuleSidePanelRowUI rowUI)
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
        // Either Shift key makes each step 10.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            ChangeAmount(direction * 10);
        }
        else
        {
            ChangeAmount(direction);
        }

        // The old loop is stopped first so that repeats never stack.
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
        // After a 0.5 s hold, the amount steps once per frame using the current direction and
        // Shift state.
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
            // Each selected item gets its own command, and all of them share the current type and
            // amount.
            Game.instance.RecordUserCommand(new AddTradeTerminalSupplyRuleUserCommand(
                buildingTradeTerminalData.building,
                currentType,
                itemTypeId,
                currentAmount), Player.me);
        }

        // The selection is cleared and the rows are rebuilt, so nothing stays toggled after
        // confirming.
        selectedItemTypeIdHash.Clear();
        DrawItems();
        Refresh();
    }
}
