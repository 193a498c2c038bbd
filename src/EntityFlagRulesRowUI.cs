/*
 * Row for one item-type rule on a flag. Init records the flag and item type the row refers to.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityFlagRulesRowUI : BaseMonoBehaviour
{
   public Button removeRuleBtn;
   private Flag flag;
   private ItemID currentItemTypeId;

   public void Init(Flag flag, ItemID itemTypeId)
   {
      this.flag = flag;
      currentItemTypeId = itemTypeId;
   }

   public void ClickRemove()
   {
   }
}
