/*
 * Gives a live status tooltip for the worker bot of a production building, rebuilt every frame
 * while hovered, and a click centres the camera on that bot. Init loads localized fallbacks,
 * builds the text and activates the tooltip in MESSAGE mode. A coroutine on CoreManager then calls
 * Refresh each frame to rebuild and push the text. Pointer exit and OnDisable stop it. The status
 * text follows the same three cases as the other worker tooltips, but a sleeping bot's idle reason
 * can also name the building's target natural resource.
 */
using System.Collections;
using System.Text;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemLiveProductionWorkerUnit : UITooltip2UITrigger, IPointerEnterHandler
{
    public EntityBuildingProductionUI productionUI;
    /// <summary>
    /// Replaced by translated text in Init before Populate first reads it.
    /// </summary>
    private string buildingUnderConstructionStrFormat = "Building under construction";
    private Coroutine updateCo;
    private string workerUnitNonExistStrFormat = "Worker bot hasn't arrived yet";
    /// <summary>
    /// Static, so it is shared by all instances of this class; Populate assigns a new builder on
    /// every call.
    /// </summary>
    private static StringBuilder strBld = new StringBuilder();

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Init();
        if (this.updateCo == null)
        {
            // Started on CoreManager, so this object cannot stop it on its own; the null check
            // keeps repeated enters from stacking loops.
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
        // The bot branch shows either an idle reason or the live status; without a bot,
        // construction state chooses between the two fallback texts.
        if (this.productionUI.workerUnit != null)
        {
            if (this.productionUI.workerUnit.isSleeping)
            {
                string str = Lexicon.GetIdleReason(this.productionUI.building.GetReasonForIdleWorker());
                // Only when the building targets a natural resource is the "<natres>" marker in
                // the idle reason replaced by that resource's name, passed through
                // ToNaturalResource.
                if (this.productionUI.building.productionData.targetNaturalResourceTypeId != NaturalResourceID._NONE)
                {
                    str = str.Replace("<natres>", CustomEnumExt.ToName(this.productionUI.building.productionData.targetNaturalResourceTypeId).ToNaturalResource());
                }
                strBld.AppendFormat(LocalizationManager.GetTranslation("BotSleepingReason", true, 0, true, false, null, null), this.productionUI.workerUnit.GetName(), str);
            }
            else
            {
                strBld.Append(this.productionUI.workerUnit.GetStatus());
            }
        }
        else if (this.productionUI.building.IsUnderConstruction())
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

    public override void OnPointerDown(PointerEventData eventData)
    {
        // A click does nothing until a worker bot exists.
        if (this.productionUI.workerUnit != null)
        {
            if (this.productionUI.workerUnit.typeId == UnitID.FISHING_BOAT_CAPTAIN)
            {
                // A fishing boat captain is tracked through the boat in its building's
                // fishing-boat production data, so the camera centres on the boat, not the unit.
                CameraManager.instance.CentreOnFloorPosition((this.productionUI.workerUnit.workerBuilding.productionData as BuildingProductionFishingBoatData).boat, 0.35f);
            }
            else
            {
                CameraManager.instance.CentreOnFloorPosition(this.productionUI.workerUnit, 0.35f);
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (this.updateCo != null)
        {
            CoreManager.instance.StopCoroutine(this.updateCo);
        }
        // Cleared even if nothing was running, so a later enter can start the loop again.
        this.updateCo = null;
    }

    private IEnumerator CustomUpdateCo()
    {
        while (true)
        {
            // Waits one frame before each rebuild, so the first Refresh follows the text Init
            // already showed.
            yield return null;
            this.Refresh();
        }
    }
}
