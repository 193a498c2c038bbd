/*
 * Pooled row showing one incoming resource exchange request of a yard: its item icon, its amount
 * and whether it recurs. Init sets the request and draws the row. Activate, which must come after
 * Init, subscribes to the request's change events so that the row redraws itself. The click
 * handlers do not change the request directly. They record user commands for the stored yard and
 * this request's item type, and the row updates when the request raises its events.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

/// <summary>
/// Panel that makes up the entity info panel
/// </summary>
public class EntityBuildingResourceExchangeIncomingRequestsRowUI:AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI amountLbl;
    public TextMeshProUGUI recurringLbl;

    private Building resourceExchangeYard;
    private BuildingResourceExchangeRequest request;

    /// <summary>
    /// Localised texts fetched once in Init, so Refresh does not look them up on every change.
    /// </summary>
    private string tempRecurringLabel;
    private string tempOneOffLabel;

    public void Init(Building resourceExchangeYard, BuildingResourceExchangeRequest request)
    {
        this.resourceExchangeYard = resourceExchangeYard;
        this.request = request;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(request.itemTypeId);
        
        tempRecurringLabel = LocalizationManager.GetTranslation("EntityTradeTerminalRecurringShort");
        tempOneOffLabel = LocalizationManager.GetTranslation("EntityTradeTerminalOnce");
        
        Refresh();
    }
    
    public override void Activate()
    {
        base.Activate();
        
        // Subscribed after base.Activate, and unsubscribed in Deactivate before request is set to
        // null.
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
            // A recurring target of 0 is shown as "[max]". A one-off request shows its current
            // amount instead.
            amountLbl.text = request.recurringTargetAmount == 0 ? "[max]" : request.recurringTargetAmount.ToString();
        } else {
            amountLbl.text = request.currentAmount.ToString();
        }

        recurringLbl.text = request.type == BuildingResourceExchangeRequest.Type.RECURRING ? tempRecurringLabel : tempOneOffLabel;
    }

    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void ClickIncAmount()
    {
        // Adds 1 to this item's request on the yard through a recorded command. The label changes
        // only when the request raises its change event.
        Game.instance.RecordUserCommand(new ChangeResourceExchangeRequestAmountUserCommand(resourceExchangeYard, request.itemTypeId, 1), Player.me);
    }

    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void ClickDecAmount()
    {
        Game.instance.RecordUserCommand(new ChangeResourceExchangeRequestAmountUserCommand(resourceExchangeYard, request.itemTypeId, -1), Player.me);
    }

    public void ClickRemove()
    {
        Game.instance.RecordUserCommand(new RemoveResourceExchangeRequestUserCommand(resourceExchangeYard, request.itemTypeId), Player.me);
    }
}
