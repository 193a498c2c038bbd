/*
 * Lists each of the player's flags, buildings, boats and trains that carries a transport rule for
 * the chosen item, or for any item of the chosen category, one pooled row each. Init sets the
 * texts and must run before Open. Each draw collects flags first, then buildings with an outgoing
 * or incoming rule, then transport boats, then trains, and forces each listed entity's in-world
 * overlay holder open. ClearFlags undoes that before the rows go back to the pool. While the panel
 * is open, a flag-rules change event redraws it.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using I2.Loc;

public class ItemInfoFlagRulesUI : ItemInfoSubPanelUI
{
    public GameObject mainMessageGrp;
    public TextMeshProUGUI mainMessageLbl;

    /// <summary>
    /// Shown instead of the main message when no entity has a matching rule.
    /// </summary>
    public TextMeshProUGUI emptyLbl;
    public GameObject emptyGrp;

    public Transform flagsHolder;

    ItemID itemTypeId;
    Item.Category itemCategory;
    List<ItemInfoFlagRulesRowUI> entityRowsUIs = new List<ItemInfoFlagRulesRowUI>();
    /// <summary>
    /// Rebuilt by each DrawFlags; the order of additions is the on-screen row order.
    /// </summary>
    List<Entity> ruleEntities = new List<Entity>();

    public void Init(ItemID itemTypeId, Item.Category itemCategory)
    {
        this.itemTypeId = itemTypeId;
        this.itemCategory = itemCategory;

        if (itemTypeId != ItemID._NONE)
        {
            emptyLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NoTransportRules"), itemTypeId.ToName().ToItemName());

            mainMessageLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("AffectedTransportRulesDesc"), itemTypeId.ToName().ToItemName());
        }
        else if (itemCategory != Item.Category._NONE)
        {
            emptyLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NoTransportRules"), itemCategory.ToName().ToItemCategoryName());

            mainMessageLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("AffectedTransportRulesDesc"), itemCategory.ToName().ToItemName());
        }
    }

    void AddListeners()
    {
        GameEventAggregator.Listen(this, "meFlagRulesChanged", Me_onFlagRulesChanged);
    }
    void RemoveListeners()
    {
        GameEventAggregator.StopListening(this, "meFlagRulesChanged");
    }

    void Me_onFlagRulesChanged()
    {
        DrawFlags();
    }

    /// <summary>
    /// Collapses the forced overlay holders through each row's entity before the rows go back to
    /// the pool; entities without a render, or with another render type, are left alone.
    /// </summary>
    void ClearFlags()
    {
        foreach(ItemInfoFlagRulesRowUI rowUI in entityRowsUIs)
        {
            EntityRender entityRender;
            if(rowUI.entity.TryGetRender(out entityRender))
            {
                if(entityRender is FlagRender)
                {
                    (entityRender as FlagRender).ToggleForceExpandOverlayHolder(false);
                }
                else if(entityRender is BuildingRender)
                {
                    (entityRender as BuildingRender).ToggleForceExpandOverlayHolder(false);
                }
                else if (entityRender is BoatRender)
                {
                    (entityRender as BoatRender).ToggleForceExpandOverlayHolder(false);
                }
                else if (entityRender is TrainEngineRender)
                {
                    (entityRender as TrainEngineRender).ToggleForceExpandOverlayHolder(false);
                }
            }
        }

        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ItemInfoFlagRulesRowUI>();
        entityRowsUIs.Clear();
    }
    /// <summary>
    /// Clears the previous rows and entity list first, so a redraw after a rules change starts
    /// empty.
    /// </summary>
    void DrawFlags()
    {
        ClearFlags();
        ruleEntities.Clear();

        // A single item needs no duplicate check, since each entity is tested only once.
        if (itemTypeId != ItemID._NONE)
        {
            foreach (Flag flag in Player.me.flags)
            {
                if (flag.HasRuleFor(itemTypeId))
                {
                    ruleEntities.Add(flag);
                }
            }

            foreach (Building building in Player.me.buildings)
            {
                if (building.HasOutgoingRuleFor(itemTypeId) || building.HasIncomingRuleFor(itemTypeId))
                {
                    ruleEntities.Add(building);
                }
            }
            // Only boats that are TransportBoat are tested; other boats are skipped.
            foreach (Boat boat in Player.me.boats)
            {
                if (boat is TransportBoat && (boat as TransportBoat).HasRuleFor(itemTypeId))
                {
                    ruleEntities.Add(boat);
                }
            }
            foreach (Train train in Player.me.trains)
            {
                if (train.HasRuleFor(itemTypeId))
                {
                    ruleEntities.Add(train);
                }
            }
        }
        else if (itemCategory != Item.Category._NONE)
        {
            // For a category, every item in it is tested, and Contains keeps an entity with rules
            // for several of those items from being listed twice. For example, a flag with rules
            // for two items of the category is added on the first match only.
            List<ItemID> itemIds = Game.instance.codex.GetItemsByCategory(itemCategory);
            foreach (Flag flag in Player.me.flags)
            {
                foreach (ItemID itemId in itemIds)
                {
                    if (flag.HasRuleFor(itemId) && !ruleEntities.Contains(flag))
                    {
                        ruleEntities.Add(flag);
                    }
                }
            }

            foreach (Building building in Player.me.buildings)
            {
                foreach (ItemID itemId in itemIds)
                {
                    if (building.HasOutgoingRuleFor(itemId) || building.HasIncomingRuleFor(itemId))
                    {
                        if (!ruleEntities.Contains(building))
                        {
                            ruleEntities.Add(building);
                        }
                    }
                }
            }
            foreach (Boat boat in Player.me.boats)
            {
                foreach (ItemID itemId in itemIds)
                {
                    if (boat is TransportBoat && (boat as TransportBoat).HasRuleFor(itemId) && !ruleEntities.Contains(boat))
                    {
                        ruleEntities.Add(boat);
                    }
                }
            }
            foreach (Train train in Player.me.trains)
            {
                foreach (ItemID itemId in itemIds)
                {
                    if (train.HasRuleFor(itemId) && !ruleEntities.Contains(train))
                    {
                        ruleEntities.Add(train);
                    }
                }
            }
        }
        // Exactly one of the message group and the empty group is active.
        mainMessageGrp.SetActive(ruleEntities.Count > 0);
        emptyGrp.SetActive(ruleEntities.Count == 0);
        foreach (Entity r in ruleEntities)
        {
            ItemInfoFlagRulesRowUI itfui = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoFlagRulesRowUI>();
            // Init runs before Activate so the row knows its entity when it subscribes to rule
            // updates.
            itfui.Init(r, itemTypeId, itemCategory);
            itfui.Activate(flagsHolder);
            entityRowsUIs.Add(itfui);

            // Forces the listed entity's in-world overlay holder open while the row is shown;
            // ClearFlags reverses it.
            EntityRender entityRender;
            if (r.TryGetRender(out entityRender))
            {
                if (entityRender is FlagRender)
                {
                    (entityRender as FlagRender).ToggleForceExpandOverlayHolder(true);
                }
                else if (entityRender is BuildingRender)
                {
                    (entityRender as BuildingRender).ToggleForceExpandOverlayHolder(true);
                }
                else if (entityRender is BoatRender)
                {
                    (entityRender as BoatRender).ToggleForceExpandOverlayHolder(true);
                }
                else if (entityRender is TrainEngineRender)
                {
                    (entityRender as TrainEngineRender).ToggleForceExpandOverlayHolder(true);
                }
            }
        }
    }

    /// <summary>
    /// Draws before listening, so later redraws come only from a rules change.
    /// </summary>
    public override void Open()
    {
        DrawFlags();

        AddListeners();

        base.Open();
    }

    /// <summary>
    /// Only refreshes the existing rows, from last to first; it does not collect the entities
    /// again.
    /// </summary>
    public override void Refresh()
    {
        int a = entityRowsUIs.Count;
        while (a-- > 0)
        {
            entityRowsUIs[a].Refresh();
        }
    }

    public override void Close()
    {
        ClearFlags();

        RemoveListeners();

        base.Close();
    }
}
