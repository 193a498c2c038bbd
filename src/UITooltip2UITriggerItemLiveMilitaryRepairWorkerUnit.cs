/*
 * Gives a live status tooltip for the worker bot of a repair sub-panel and rebuilds it each frame
 * while hovered. Init loads the localized fallback strings, builds the text once and activates the
 * MESSAGE-mode tooltip. A coroutine on CoreManager then calls Refresh every frame, which rebuilds
 * the text and pushes it into the already open tooltip. Exiting or disabling stops the coroutine
 * and clears the handle.
 */
using System.Collections;
using System.Text;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemLiveMilitaryRepairWorkerUnit : UITooltip2UITrigger, IPointerEnterHandler
{
    public EntityBuildingMilitarySubPanelRepairUI repairUI;
    /// <summary>
    /// Default texts that Init overwrites with the localized
    /// "UnitTooltip_BuildingUnderConstruction" and "UnitTooltip_NotArrived" entries.
    /// </summary>
    private string buildingUnderConstructionStrFormat = "Building under construction";
    private Coroutine updateCo;
    private string workerUnitNonExistStrFormat = "Worker bot hasn't arrived yet";
    /// <summary>
    /// Shared across all instances of this class; each Populate call swaps in a new builder rather
    /// than clearing it.
    /// </summary>
    private static StringBuilder strBld = new StringBuilder();

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Init();
        if (this.updateCo == null)
        {
            // The coroutine runs on CoreManager, not this object, so it must be stopped by hand;
            // the guard keeps a single loop per hover.
            this.updateCo = CoreManager.instance.StartCoroutine(this.CustomUpdateCo());
        }
    }

    protected virtual void Init()
    {
        this.buildingUnderConstructionStrFormat = LocalizationManager.GetTranslation("UnitTooltip_BuildingUnderConstruction", true, 0, true, false, null, null);
        this.workerUnitNonExistStrFormat = LocalizationManager.GetTranslation("UnitTooltip_NotArrived", true, 0, true, false, null, null);
        this.Populate();
        GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, strBld.ToString().ParseGameText());
    }

    protected void Refresh()
    {
        this.Populate();
        GameUI.instance.uiTooltip2UI.Refresh(strBld.ToString().ParseGameText());
    }

    private void Populate()
    {
        strBld = new StringBuilder();
        // With a bot present, a sleeping bot shows a name and idle reason and an awake bot shows
        // its status; with no bot, the building's construction state picks the message.
        if (this.repairUI.workerUnit != null)
        {
            if (this.repairUI.workerUnit.isSleeping)
            {
                strBld.AppendFormat(LocalizationManager.GetTranslation("BotSleepingReason", true, 0, true, false, null, null), this.repairUI.workerUnit.GetName(), Lexicon.GetIdleReason(this.repairUI.building.GetReasonForIdleWorker()));
            }
            else
            {
                strBld.Append(this.repairUI.workerUnit.GetStatus());
            }
        }
        else if (this.repairUI.building.IsUnderConstruction())
        {
            strBld.Append(this.buildingUnderConstructionStrFormat);
        }
        else
        {
            strBld.Append(this.workerUnitNonExistStrFormat);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (this.updateCo != null)
        {
            CoreManager.instance.StopCoroutine(this.updateCo);
            this.updateCo = null;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (this.updateCo != null)
        {
            CoreManager.instance.StopCoroutine(this.updateCo);
        }
        // Set to null whether or not a coroutine was running, so re-enabling and hovering restarts
        // the updates.
        this.updateCo = null;
    }

    private IEnumerator CustomUpdateCo()
    {
        while (true)
        {
            // Yields first, so each Refresh runs on a later frame than the call that started the
            // loop.
            yield return null;
            this.Refresh();
        }
    }
}
