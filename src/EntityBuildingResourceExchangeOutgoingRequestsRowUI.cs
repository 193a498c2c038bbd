/*
 * Pooled row showing one request held by the matched yard, in the outgoing resource exchange
 * panel: the item icon, the amount and whether it recurs. Init stores the yard passed in, which
 * the outgoing panel sets to the matched building, along with the request, and then draws the row.
 * Activate subscribes to the request's change events so that the row redraws itself. Deactivate
 * unsubscribes and clears the references so the row can be reused.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

/// <summary>
/// Panel that makes up the entity info panel
/// </summary>
public class EntityBuildingResourceExchangeOutgoingRequestsRowUI:AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI amountLbl;
    public TextMeshProUGUI recurringLbl;

    private Building resourceExchangeYard;
    private BuildingResourceExchangeRequest request;

    private string tempRecurringLabel;
    private string tempOneOffLabel;
    
    public void Init(Building otherResourceExchangeYard, BuildingResourceExchangeRequest request)
    {
        // The building passed here is the one that owns the request, which is the matched yard
        // when the outgoing panel builds this row.
        resourceExchangeYard = otherResourceExchangeYard;
        this.request = request;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(request.itemTypeId);
        
        tempRecurringLabel = LocalizationManager.GetTranslation("EntityTradeTerminalRecurringShort");
        tempOneOffLabel = LocalizationManager.GetTranslation("EntityTradeTerminalOnce");
        
        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
        
        // Init must have set request before this line; the handlers are removed again in
        // Deactivate.
        request.onChanged += Rule_onChanged;
        request.onCurrentAmountChanged += Rule_onCurrentAmountChanged;
    }

    public override void Deactivate()
    {
        request.onChanged -= Rule_onChanged;
        request.onCurrentAmountChanged -= Rule_onCurrentAmountChanged;
        
        resourceExchangeYard = null;
        request = null;
        base.Deactivate();
    }

    private void Rule_onChanged(BuildingResourceExchangeRequest obj)
    {
        Refresh();
    }

    private void Rule_onCurrentAmountChanged(BuildingResourceExchangeRequest obj)
    {
        Refresh();
    }

    private void Refresh()
    {
        if (request.type == BuildingResourceExchangeRequest.Type.RECURRING) {
            // For a recurring request the target is shown, with 0 shown as "[max]". For a one-off
            // request the current amount is shown.
            amountLbl.text = request.recurringTargetAmount == 0 ? "[max]" : request.recurringTargetAmount.ToString();
        } else {
            amountLbl.text = request.currentAmount.ToString();
        }

        recurringLbl.text = request.type == BuildingResourceExchangeRequest.Type.RECURRING ? tempRecurringLabel : tempOneOffLabel;
    }

    public void ClickRemove()
    {
        // The remove command targets the building that the stored yard's exchange data reports as
        // its match, not the stored yard itself.
        Game.instance.RecordUserCommand(new RemoveResourceExchangeRequestUserCommand(resourceExchangeYard.resourceExchangeData.matchBuilding, request.itemTypeId), Player.me);
    }
}
