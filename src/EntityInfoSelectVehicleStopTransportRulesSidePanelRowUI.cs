/*
 * One listed transport rule for a boat's or train's stop, shown as an item icon. Init stores the
 * vehicle, stop, item and rule type, and ClickRemoveRule records a command for the local player to
 * remove that rule. Deactivate drops the references before pooling.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI : AssetPoolItem {
    public Image iconImg;

    TransportBoat boat;
    Train train;
    VehicleStop vehicleStop;
    ItemID itemTypeId;
    TransportRuleType transportRuleType;

    public void Init(TransportBoat boat, Train train, VehicleStop vehicleStop, ItemID itemTypeId, TransportRuleType transportRuleType) {
        this.boat = boat;
        this.train = train;
        this.vehicleStop = vehicleStop;
        this.itemTypeId = itemTypeId;
        this.transportRuleType = transportRuleType;

        Refresh();
    }

    public override void Deactivate() {
        boat = null;
        train = null;
        vehicleStop = null;
        base.Deactivate();
    }

    public void Refresh() {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
    }

    public void ClickRemoveRule() {
        Game.instance.RecordUserCommand(new RemoveVehicleStopTransportRuleUserCommand(boat, train, vehicleStop, itemTypeId, transportRuleType), Player.me);
    }
}
