/*
 * On pointer enter, shows a MESSAGE tooltip titled with the localized text under the
 * MarketItemBuyOnly key.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerBuyOnly : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, Lexicon.GetLocalizedText("MarketItemBuyOnly", false));
	}
}
