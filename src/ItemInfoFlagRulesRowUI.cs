/*
 * One pooled row for an entity that carries transport rules: it shows the entity's icon and name,
 * plus the rule overlay icons built by the matching in-world overlay holder. Init must set the
 * entity before Activate, since Activate subscribes to that entity's rules-updated event by its
 * runtime type, and each update rebuilds the icons. Deactivate unsubscribes, forgets the entity
 * and returns the icons. ClickGoTo centres the camera on the entity and opens its info panel at a
 * rules section.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class ItemInfoFlagRulesRowUI : AssetPoolItem
{
    public Image iconLbl;
    public TextMeshProUGUI titleLbl;
    public Transform iconHolderTfm;
    List<InWorldEntityOverlayBaseUI> icons = new List<InWorldEntityOverlayBaseUI>();
    ItemID itemTypeId;
    Item.Category itemCategory;
    /// <summary>
    /// Read by the owning panel to reach the entity's render; set to null in Deactivate.
    /// </summary>
    public Entity entity { get; private set; }

    public void Init(Entity entity, ItemID itemTypeId, Item.Category itemCategory)
    {
        this.entity = entity;
        this.itemTypeId = itemTypeId;
        this.itemCategory = itemCategory;

        iconLbl.sprite = IconManager.instance.GetSpriteIcon(entity);
        titleLbl.text = entity.GetName();

        Refresh();

        RefreshIcons();
    }

    /// <summary>
    /// Subscribes by matching the entity's type, so a null entity, or one of none of these four
    /// types, gets no updates.
    /// </summary>
    public override void Activate()
    {
        if (entity is Flag)
        {
            (entity as Flag).onTransportRulesUpdated += Flag_onTransportRulesUpdated;
        }
        else if (entity is Building)
        {
            (entity as Building).onTransportRulesUpdated += Building_onTransportRulesUpdated;
        }
        else if (entity is TransportBoat)
        {
            (entity as TransportBoat).onTransportRulesUpdated += TransportBoat_onTransportRulesUpdated;
        }
        else if (entity is Train)
        {
            (entity as Train).onTransportRulesUpdated += Train_onTransportRulesUpdated;
        }
        base.Activate();
    }
    /// <summary>
    /// Unsubscribes before clearing entity, because the type checks need it; a missed unsubscribe
    /// would leave the entity's event pointing at this row after it returns to the pool.
    /// </summary>
    public override void Deactivate()
    {
        if (entity is Flag)
        {
            (entity as Flag).onTransportRulesUpdated -= Flag_onTransportRulesUpdated;
        }
        else if (entity is Building)
        {
            (entity as Building).onTransportRulesUpdated -= Building_onTransportRulesUpdated;
        }
        else if (entity is TransportBoat)
        {
            (entity as TransportBoat).onTransportRulesUpdated -= TransportBoat_onTransportRulesUpdated;
        }
        else if (entity is Train)
        {
            (entity as Train).onTransportRulesUpdated -= Train_onTransportRulesUpdated;
        }
        entity = null;
        ClearIcons();
        base.Deactivate();
    }

    void Flag_onTransportRulesUpdated(Flag obj)
    {
        RefreshIcons();
    }
    void Building_onTransportRulesUpdated(Building obj)
    {
        RefreshIcons();
    }
    void TransportBoat_onTransportRulesUpdated(VehicleStop obj)
    {
        RefreshIcons();
    }
    void Train_onTransportRulesUpdated(VehicleStop obj)
    {
        RefreshIcons();
    }

    public void Refresh()
    {
    }

    /// <summary>
    /// Returns overlay icons to the pool from the end of the list and empties it.
    /// </summary>
    void ClearIcons()
    {
        int a = icons.Count;
        while (a-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldEntityOverlayBaseUI>(icons[a]);
        }
        icons.Clear();
    }

    /// <summary>
    /// Clears first so repeated updates don't stack icons. Then the overlay holder for the entity's
    /// type fills the list with all rule overlays, and each is switched to UI mode and parented
    /// under the icon holder.
    /// </summary>
    void RefreshIcons()
    {
        ClearIcons();
        if (entity is Flag)
        {
            InWorldFlagOverlayHolderUI.GetOverlays(icons, entity as Flag, InWorldFlagOverlayHolderUI.RefreshTypes._ALL, InWorldFlagOverlayHolderUI.FilterMode.FLAG_ROW);
        }
        else if (entity is Building)
        {
            InWorldEntityOverlayHolderUI.GetOverlays(icons, entity as Building, InWorldEntityOverlayHolderUI.RefreshTypes._ALL, InWorldEntityOverlayHolderUI.FilterMode.RULES);
        }
        else if (entity is Boat)
        {
            InWorldBoatOverlayHolderUI.GetRuleOverlays(icons, entity as TransportBoat, InWorldBoatOverlayHolderUI.RefreshTypes._ALL, InWorldBoatOverlayHolderUI.FilterMode.RULES);
        }
        else if (entity is Train)
        {
            InWorldTrainOverlayHolderUI.GetRuleOverlays(icons, entity as Train, InWorldTrainOverlayHolderUI.RefreshTypes._ALL, InWorldTrainOverlayHolderUI.FilterMode.RULES);
        }

        int c = icons.Count;
        for (int a = 0; a < c; a++)
        {
            icons[a].SetMode(InWorldEntityOverlayBaseUI.Mode.UI);
            icons[a].Activate(iconHolderTfm);
        }                
    }

    /// <summary>
    /// A flag opens its rules section. A transport building opens export rules if it has any
    /// outgoing rule, else import rules if it has an incoming one, else the automatic section.
    /// Everything else uses the automatic section.
    /// </summary>
    public void ClickGoTo()
    {
        CameraManager.instance.CentreOnFloorPosition(entity);
        if (entity.type == EntityInfo.Type.FLAG)
        {
            GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section.FLAG_RULES);
        }
        else if(entity.type == EntityInfo.Type.BUILDING && (entity as Building).IsTransportBuilding())
        {
            Building tb = entity as Building;
            if(tb.HasOutgoingRuleAtAll())
            {
                GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section.BUILDING_EXPORT_TRANSPORT_RULES);
            }
            else if(tb.HasIncomingRuleAtAll())
            {
                GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section.BUILDING_IMPORT_TRANSPORT_RULES);
            }
            else
            {
                GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section._AUTO);
            }
        }
        else
        {
            GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section._AUTO);
        }
    }
}
