/*
 * Marks an urgent demand at a building, either for a single item or for an item category. Each
 * Init overload sets the icon and fills only its own demand property, and later handlers branch on
 * whichever property is non-null. It never calls StartRefresh and Refresh is empty, so the icon
 * stays fixed until the overlay is rebuilt. Hovering builds a localized sentence naming the
 * building, the item or category, the demand source and any flag rule involved. A left click in
 * select mode opens the entity panel section that matches the demand's source type.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldEntityOverlayDemandUI : InWorldEntityOverlayBaseUI
{
    public Image iconImg;
    public TextMeshProUGUI amountLbl;

    public Building building { get; private set; }
    public ItemDisplayProps itemDisplayProps { get; private set; }
    public ItemDemand itemDemand { get; private set; }
    public ItemCategoryDemand itemCategoryDemand { get; private set; }

    Dictionary<ItemDemandBase.SourceType, Sprite> demandTypeSpriteDict;

    /// <summary>
    /// Leaves itemCategoryDemand untouched; Deactivate nulls both demand properties, so after a
    /// return to the pool only the one set here is non-null.
    /// </summary>
    public void Init(Entity entity, int priority, ItemDemand itemDemand)
    {
        this.building = entity as Building;
        this.itemDemand = itemDemand;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemDemand.itemTypeId);
        base.Init(entity, priority);
    }

    public void Init(Entity entity, int priority, ItemCategoryDemand itemCategoryDemand)
    {
        this.building = entity as Building;
        this.itemCategoryDemand = itemCategoryDemand;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemCategoryDemand.category);
        base.Init(entity, priority);
    }

    public override void Deactivate()
    {
        itemDemand = null;
        itemDisplayProps = null;
        itemCategoryDemand = null;
        building = null;
        base.Deactivate();
    }

    public override void Refresh()
    {
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        // The item demand is checked first, so if both were set the item tooltip wins.
        if (itemDemand != null)
        {
            // Format arguments are the building instance name, the item name, the lowercased
            // source name, and a rules line prefixed with a newline only when a flag rule affects
            // the demand.
            GameUI.instance.uiTooltip2UI.Activate(this, itemDemand.itemTypeId,
            LocalizationManager.GetTranslation("OverlayDemandUI_UrgentSource").FormatString(building.GetName().ToBuildingInstance(), itemDemand.itemTypeId.ToName().ToItemName(), Lexicon.GetName(itemDemand.sourceType).ToLower(), itemDemand.isAffectedByFlagRule ? "\n" + LocalizationManager.GetTranslation("OverlayDemandUI_RulesAffected") : ""));
        }
        else if (itemCategoryDemand != null)
        {
            // The WATER category is presented as the single WATER item, using the item icon and
            // item name; every other category uses the category icon and category name.
            if (itemCategoryDemand.category == Item.Category.WATER) GameUI.instance.uiTooltip2UI.Activate(this, ItemID.WATER,
            LocalizationManager.GetTranslation("OverlayDemandUI_UrgentSource").FormatString(building.GetName().ToBuildingInstance(), ItemID.WATER.ToName().ToItemName(), Lexicon.GetName(itemCategoryDemand.sourceType).ToLower(), itemCategoryDemand.isAffectedByFlagRule ? "\n" + LocalizationManager.GetTranslation("OverlayDemandUI_RulesAffected") : ""));
            else GameUI.instance.uiTooltip2UI.Activate(this, itemCategoryDemand.category,
            LocalizationManager.GetTranslation("OverlayDemandUI_UrgentSource").FormatString(building.GetName().ToBuildingInstance(), itemCategoryDemand.category.ToName().ToItemCategoryName(), Lexicon.GetName(itemCategoryDemand.sourceType).ToLower(), itemCategoryDemand.isAffectedByFlagRule ? "\n" + LocalizationManager.GetTranslation("OverlayDemandUI_RulesAffected") : ""));
        }

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        if (!ValidatePointerClick(eventData)) return;

        // Precedence is the display props' demand, then the category demand, then the item demand,
        // with None when none is set.
        ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.None;
        if (itemDisplayProps != null && itemDisplayProps.itemDemand != null) sourceType = itemDisplayProps.itemDemand.sourceType;
        else if (itemCategoryDemand != null) sourceType = itemCategoryDemand.sourceType;
        else if (itemDemand != null) sourceType = itemDemand.sourceType;

        // Source types without a case, None included, select nothing but still reach the base
        // handler, which dismisses any prompt.
        switch (sourceType)
        {
            case ItemDemandBase.SourceType.Construction:
                GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_CONSTRUCTION);
                break;

            case ItemDemandBase.SourceType.Boat_Construction:
                GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BOATYARD_DOCKS);
                break;

            // Fuel demand opens the same production section as Production demand.
            case ItemDemandBase.SourceType.Fuel:
                GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
                break;

            case ItemDemandBase.SourceType.Research:
                GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_TECH);
                break;

            case ItemDemandBase.SourceType.Residents_Active_Needs:
                GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_RESIDENCE_NEEDS);
                break;

            case ItemDemandBase.SourceType.Production:
                GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
                break;
        }

        base.OnPointerDown(eventData);
    }
}
