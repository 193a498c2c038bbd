/*
 * One row showing how much of a single resource cost has been delivered so far. Init binds the
 * RunningCost and shows the row. Refresh draws the resource name, a "current/needed" label and a
 * bar scaled to maxWidth.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityEngineYardSidingConstructionRowUI : BaseMonoBehaviour
{
   public Text nameLabel;
   public Text progressLabel;
   public RawImage parentBar;
   public RawImage widthBar;
   public int maxWidth;

   private RunningCost runningCost;

   public void Init(RunningCost runningCost)
   {
      this.runningCost = runningCost;
      gameObject.SetActive(true);
   }

   public void Refresh()
   {
      ResourceInfo info = runningCost.cost.itemTypeId.ToInfo();
      nameLabel.text = info.GetName();
      // Progress is a fraction of the required quantity. With 3 of 12 delivered it is 0.25, so a
      // maxWidth of 200 gives a bar 50 wide. The bar switches to the full-supply colour once
      // progress reaches 1.
      float progress = runningCost.currentAmount / (float)runningCost.cost.quantity;
      progressLabel.text = runningCost.currentAmount.ToString() + "/" +
                           runningCost.cost.quantity.ToString();
      widthBar.rectTransform.sizeDelta = new Vector2(maxWidth * progress, widthBar.rectTransform.sizeDelta.y);
      widthBar.color = progress < 1 ? ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY : ResourceSingleton<GameColours>.Instance.FULL_SUPPLY;
   }
}
