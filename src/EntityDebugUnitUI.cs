/*
 * Shows a debug readout for one unit. Init stores the unit and opens the panel. Refresh copies the
 * unit's state, progress, target item, carried item and target flag into labels. For carriers it
 * also shows both directed connections of the unit's land route. Close drops the unit reference,
 * so Refresh and the click handlers only work between Init and Close.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class EntityDebugUnitUI : EntitySubInfoUI
{
   public TextMeshProUGUI stateLbl;
   public TextMeshProUGUI targetItemLbl;
   public TextMeshProUGUI carryingItemLbl;
   public TextMeshProUGUI targetFlagLbl;
   public TextMeshProUGUI roadCost1Lbl;
   public TextMeshProUGUI roadCost2Lbl;
   public Button forceCarrierRecheckBtn;

   private Unit unit;

   public void Init(Unit unit)
   {
      this.unit = unit;
      Open();
   }

   public override void Close()
   {
      base.Close();
      unit = null;
   }

   public override void Refresh()
   {
      // Progress is formatted to one decimal place, so a progress of 0.42 shows after the state
      // name as "0.4".
      stateLbl.text = unit.state.ToString() + " " + unit.GetProgress().ToString("0.0");
      targetItemLbl.text = unit.targetItem != null ? unit.targetItem.ToString() : "-";
      carryingItemLbl.text = unit.carryingItem != null ? unit.carryingItem.ToString() : "-";
      targetFlagLbl.text = unit.targetFlag != null
         ? unit.targetFlag.ToString()
         : "-";

      if (unit.typeId == UnitID.CARRIER)
      {
         // The route is looked up in both directions, flag1 to flag2 and flag2 to flag1, so each
         // label shows one direction's cost. The cast to RoadConnection is what gives access to
         // blockedCost.
         TransportConnection connection1 =
            unit.landRoute.flag1.GetTransportConnection(unit.landRoute.flag2);
         // The placeholders are reordered so each label reads "[uid] startFlag -> endFlag: cost
         // [B:blockedCost]". The cost is asked for ItemID._ALL_ITEMS.
         roadCost1Lbl.text = ReusableData.FormatString(
            "[{3}] {0} -> {1}: {2} [B:{4}]",
            connection1.GetStartFlag().uid,
            connection1.GetEndFlag().uid,
            connection1.GetCost(ItemID._ALL_ITEMS),
            connection1.uid,
            (connection1 as RoadConnection).blockedCost);
         TransportConnection connection2 =
            unit.landRoute.flag2.GetTransportConnection(unit.landRoute.flag1);
         roadCost2Lbl.text = ReusableData.FormatString(
            "[{3}] {0} -> {1}: {2} [B:{4}]",
            connection2.GetStartFlag().uid,
            connection2.GetEndFlag().uid,
            connection2.GetCost(ItemID._ALL_ITEMS),
            connection2.uid,
            (connection2 as RoadConnection).blockedCost);
      }
      else
      {
         roadCost1Lbl.text = "-";
         roadCost2Lbl.text = "-";
      }

      // The recheck button is visible only while the shown unit is a carrier, matching the road
      // labels above.
      forceCarrierRecheckBtn.gameObject.SetActive(unit.typeId == UnitID.CARRIER);
   }

   public void ClickDestruction()
   {
      unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
   }

   public void ClickForceReturnToIdle()
   {
      unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
   }

   public void ClickForceCarrierRecheck()
   {
      // The recheck is recorded as a user command for the unit's owner instead of being applied to
      // the unit directly.
      Game.instance.RecordUserCommand(new ForceCarrierCheckUserCommand(unit), unit.ownerData.owner);
   }
}
