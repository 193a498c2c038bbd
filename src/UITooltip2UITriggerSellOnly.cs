/*
 * On pointer enter, shows the shared tooltip in MESSAGE mode with the localized
 * "MarketItemSellOnly" text.
 */
using UnityEngine.EventSystems;

public class UITooltip2UITriggerSellOnly : UITooltip2UITrigger, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, Lexicon.GetLocalizedText("MarketItemSellOnly", false));
    }
}
