/*
 * Shows the state of the worker bot of a tech research building in a tooltip that updates every
 * frame while the pointer stays on it. On enter, Init swaps in localized fallback texts, builds
 * the text and opens the tooltip in MESSAGE mode. A CoreManager coroutine then rebuilds the text
 * and refreshes the open tooltip each frame, until pointer exit or OnDisable stops it.
 */
using I2.Loc;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemLiveTechResearchWorkerUnit : UITooltip2UITrigger, IPointerEnterHandler
{
    public EntityBuildingTechResearchSubPanelProgressUI techResearchUI;
    /// <summary>
    /// These defaults only hold until Init loads their translations.
    /// </summary>
    private string buildingUnderConstructionStrFormat = "Building under construction";
    private Coroutine updateCo;
    private string workerUnitNonExistStrFormat = "Worker bot hasn't arrived yet";
    /// <summary>
    /// One builder shared by every instance of this class, replaced anew in each Populate.
    /// </summary>
    private static StringBuilder strBld = new StringBuilder();
    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Init();
        if (this.updateCo == null)
        {
            // The guard keeps one update loop per hover; the loop lives on CoreManager and has to
            // be stopped here by hand.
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
        // Order of checks: a bot that exists and sleeps gives a name and idle reason; a bot that
        // is awake gives its status; no bot gives the construction or not-arrived message.
        if (this.techResearchUI.workerUnit != null)
        {
            if (this.techResearchUI.workerUnit.isSleeping)
            {
                strBld.AppendFormat(LocalizationManager.GetTranslation("BotSleepingReason", true, 0, true, false, null, null), this.techResearchUI.workerUnit.GetName(), Lexicon.GetIdleReason(this.techResearchUI.building.GetReasonForIdleWorker()));
            }
            else
            {
                strBld.Append(this.techResearchUI.workerUnit.GetStatus());
            }
        }
        else if (this.techResearchUI.building.IsUnderConstruction())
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
        // Nulling it in all cases lets the next pointer enter start a new loop.
        this.updateCo = null;
    }

    private IEnumerator CustomUpdateCo()
    {
        while (true)
        {
            // The first yield puts each Refresh one frame after the previous update.
            yield return null;
            this.Refresh();
        }
    }
}
