/*
 * Pooled row showing one item icon under a transport rule. Init stores the flag, building, item
 * type and rule type. Clicking remove records a RemoveFlagTransportRuleUserCommand for the local
 * player built from these stored values.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityFlagTransportRulesRowUI : AssetPoolItem
{
   public Image iconImg;

   private Flag flag;
   private Building building;
   private ItemID itemTypeId;
   private TransportRuleType transportRuleType;

   public void Init(Flag flag, Building building, ItemID itemTypeId, TransportRuleType transportRuleType)
   {
      this.flag = flag;
      this.building = building;
      this.itemTypeId = itemTypeId;
      this.transportRuleType = transportRuleType;
      Refresh();
   }
   
   public override void Deactivate()
   {
      // Drops the flag and building references before the row goes back to the pool.
      flag = null;
      building = null;
      base.Deactivate();
   }

   public void Refresh()
   {
      iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
   }

   public void ClickRemoveRule()
   {
      Game.instance.RecordUserCommand(new RemoveFlagTransportRuleUserCommand(flag, building, itemTypeId, transportRuleType), Player.me);
   }
}
