/*
 * Shows a live status tooltip for the worker bot of an attack sub-panel and rewrites its text
 * every frame while the pointer is over it. Pointer enter runs Init, which loads localized
 * strings, builds the text and activates the tooltip in MESSAGE mode. It then starts a coroutine
 * on CoreManager that calls Refresh each frame to rebuild the text in place. Pointer exit and
 * OnDisable stop that coroutine, since it does not run on this component.
 */
using System.Collections;
using System.Text;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemLiveMilitaryAttackWorkerUnit : UITooltip2UITrigger, IPointerEnterHandler
{
    public EntityBuildingMilitarySubPanelAttackUI attackUI;
    /// <summary>
    /// English fallbacks; Init replaces both with their translations before any text is built.
    /// </summary>
    private string buildingUnderConstructionStrFormat = "Building under construction";
    private Coroutine updateCo;
    private string workerUnitNonExistStrFormat = "Worker bot hasn't arrived yet";
    /// <summary>
    /// Static, so every instance of this class shares it; Populate puts a new builder here on each
    /// call.
    /// </summary>
    private static StringBuilder strBld = new StringBuilder();

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Init();
        if (this.updateCo == null)
        {
            // The null check stops a second update loop from starting if enter fires again before
            // exit.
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
        // Text cases: a sleeping bot gives its name plus the building's idle reason, an awake bot
        // gives its status, and with no bot the text reads "under construction" or "not arrived
        // yet".
        if (this.attackUI.workerUnit != null)
        {
            if (this.attackUI.workerUnit.isSleeping)
            {
                strBld.AppendFormat(LocalizationManager.GetTranslation("BotSleepingReason", true, 0, true, false, null, null), this.attackUI.workerUnit.GetName(), Lexicon.GetIdleReason(this.attackUI.building.GetReasonForIdleWorker()));
            }
            else
            {
                strBld.Append(this.attackUI.workerUnit.GetStatus());
            }
        }
        else if (this.attackUI.building.IsUnderConstruction())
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
        // Cleared even when it was already null, so the next pointer enter always starts a fresh
        // loop.
        this.updateCo = null;
    }

    private IEnumerator CustomUpdateCo()
    {
        while (true)
        {
            // It yields before refreshing, so the first rebuild comes one frame after Init has
            // shown the tooltip.
            yield return null;
            this.Refresh();
        }
    }
}
