/*
 * Builds and owns a building's list of active needs from the info for its current age, indexes
 * them by item type or by category, and sums their energy potential. Each need's RefreshState
 * calls back into RefreshActiveNeedsData. That method folds all need states into one satisfaction
 * state and announces changes through an event. The list is built on creation, re-initialised
 * after loading and rebuilt on upgrade, reusing needs whose category matches.
 * CarryOverFromOtherNeedsData can also copy supply timing from another building's needs.
 */
using System;
using System.Collections.Generic;

public class BuildingActiveNeedsData : EntityDataComponent
{
    public enum Type
    {
        ITEM,
        CATEGORY
    }

    public List<BuildingActiveNeed> activeNeeds = new List<BuildingActiveNeed>();
    /// <summary>
    /// Set by whichever need was indexed last: a need with an item type sets ITEM, otherwise one
    /// with a category sets CATEGORY.
    /// </summary>
    public Type type;

    public Dictionary<Item.Category, BuildingActiveNeed> activeNeedCategoryDict = new Dictionary<Item.Category, BuildingActiveNeed>(new ItemCategoryComparer());
    public Dictionary<ItemID, BuildingActiveNeed> activeNeedItemDict = new Dictionary<ItemID, BuildingActiveNeed>(new ItemIDComparer());

    public SatisfactionState state;

    public float energyPotential;

    /// <summary>
    /// Count from the last build of the list; the energy loops run up to it rather than up to
    /// activeNeeds.Count.
    /// </summary>
    private int activeNeedCount;

    public BuildingActiveNeedsData()
    {
        typeId = EntityDataComponent.TypeID.Building_Active_Needs;
    }

    public BuildingActiveNeedsInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingActiveNeedsInfo>(building.age, EntityDataComponent.TypeID.Building_Active_Needs);
    }

    public BuildingActiveNeedsInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingActiveNeedsInfo>(building.age.ToNextAge(), EntityDataComponent.TypeID.Building_Active_Needs);
    }

    public event Action<SatisfactionState> onSatisfactionChanged;

    public enum SatisfactionState
    {
        None,
        Empty,
        Partial,
        Full
    }

    private Building building;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        building = entity as Building;

        energyPotential = 0;

        var activeNeedInfos = GetInfo().needs;
        activeNeedCount = activeNeedInfos.Count;
        for (var i = 0; i < activeNeedCount; i++)
        {
            var activeNeedInfo = activeNeedInfos[i];
            var activeNeed = new BuildingActiveNeed();
            activeNeed.Init(i, building, activeNeedInfo);
            activeNeeds.Add(activeNeed);

            // An item type takes precedence over a category. A need with neither stays in the list
            // but goes into no dictionary.
            if (activeNeedInfo.itemTypeId != ItemID._NONE)
            {
                type = Type.ITEM;
                activeNeedItemDict[activeNeedInfo.itemTypeId] = activeNeed;
            }
            else if (activeNeedInfo.itemCategory != Item.Category._NONE)
            {
                type = Type.CATEGORY;
                activeNeedCategoryDict[activeNeedInfo.itemCategory] = activeNeed;
            }

            energyPotential += activeNeed.energyPotential;
        }

        // Auto-upgraded buildings skip the initial ProcessActiveNeeds call.
        if (building.state != Building.State.AUTO_UPGRADED)
        {
            building.ProcessActiveNeeds();
        }
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        building = entity as Building;

        activeNeedCount = activeNeeds.Count;
        for (var i = 0; i < activeNeedCount; i++)
        {
            var activeNeed = activeNeeds[i];
            // Needs come back from Deserialise holding only info, state and their ticks. Init
            // restores index, parent, tick lengths and consumption stat, and the dictionaries are
            // refilled below.
            activeNeed.Init(i, building, activeNeed.info);

            if (activeNeed.info.itemTypeId != ItemID._NONE)
            {
                type = Type.ITEM;
                activeNeedItemDict[activeNeed.info.itemTypeId] = activeNeed;
            }
            else if (activeNeed.info.itemCategory != Item.Category._NONE)
            {
                type = Type.CATEGORY;
                activeNeedCategoryDict[activeNeed.info.itemCategory] = activeNeed;
            }

            energyPotential += activeNeed.energyPotential;
        }
    }

    public override void OnDestroy()
    {
        // Withdraws the global timestamp of each need that has one, keyed by building and that
        // need's nextConsumptionTick.
        var i = activeNeeds.Count;
        while (i-- > 0)
        {
            if (activeNeeds[i].timestamp != null)
            {
                Game.instance.RemoveBuildingActiveNeedTimestamp(building, activeNeeds[i].nextConsumptionTick);
            }
        }

        base.OnDestroy();
    }

    public void OnUpgrade()
    {
        activeNeeds.Clear();
        energyPotential = 0;

        var activeNeedInfos = GetInfo().needs;
        activeNeedCount = activeNeedInfos.Count;
        for (var i = 0; i < activeNeedCount; i++)
        {
            var activeNeedInfo = activeNeedInfos[i];
            var newDemand = false;

            BuildingActiveNeed activeNeed;

            // A need whose category already has an entry is reused. Because Init leaves state and
            // emptyTick untouched, its supply timing survives the upgrade. Only newly created
            // needs get a demand check.
            if (activeNeedCategoryDict.ContainsKey(activeNeedInfo.itemCategory))
            {
                activeNeed = activeNeedCategoryDict[activeNeedInfo.itemCategory];
            }
            else
            {
                activeNeed = new BuildingActiveNeed();
                newDemand = true;
            }

            activeNeed.Init(i, building, activeNeedInfo);
            activeNeeds.Add(activeNeed);

            if (newDemand)
            {
                building.CheckActiveNeedDemandByCategory(activeNeed);
            }

            if (activeNeedInfo.itemTypeId != ItemID._NONE)
            {
                type = Type.ITEM;
                activeNeedItemDict[activeNeedInfo.itemTypeId] = activeNeed;
            }
            else if (activeNeedInfo.itemCategory != Item.Category._NONE)
            {
                type = Type.CATEGORY;
                activeNeedCategoryDict[activeNeedInfo.itemCategory] = activeNeed;
            }

            energyPotential += activeNeed.energyPotential;
        }
    }

    public void CarryOverFromOtherNeedsData(BuildingActiveNeedsData otherNeedsData)
    {
        for (var n = 0; n < otherNeedsData.activeNeeds.Count; n++)
        {
            var otherNeed = otherNeedsData.activeNeeds[n];
            // Matches by item category: the first need with that category takes the timing, and
            // needs with no match keep their own.
            var newNeed = activeNeeds.Find(_need => _need.info.itemCategory == otherNeed.info.itemCategory);

            if (newNeed != null)
            {
                newNeed.CarryOver(otherNeed);
            }
        }

        building.ProcessActiveNeeds();
        building.activeNeedsData.RefreshActiveNeedsData();
    }

    public void RefreshActiveNeedState(int index)
    {
        activeNeeds[index].RefreshState();
    }

    public void RefreshActiveNeedsData()
    {
        var previousState = state;

        var i = activeNeeds.Count;
        var c = i;
        var fStates = 0;
        var eStates = 0;
        var pStates = 0;

        while (i-- > 0)
        {
            switch (activeNeeds[i].state)
            {
                case BuildingActiveNeed.State.Full:
                    fStates++;
                    break;
                case BuildingActiveNeed.State.Empty:
                case BuildingActiveNeed.State.None:
                    eStates++;
                    break;
                case BuildingActiveNeed.State.Partial:
                    pStates++;
                    break;
            }
        }

        // All Full gives Full, all Empty or None gives Empty, and any other mix gives Partial;
        // e.g. Full, Full, Empty gives Partial. An empty list counts as Full, since both counts
        // are 0.
        if (fStates == c)
        {
            state = SatisfactionState.Full;
        }
        else if (eStates == c)
        {
            state = SatisfactionState.Empty;
        }
        else
        {
            state = SatisfactionState.Partial;
        }

        if (state != previousState)
        {
            // A change is announced only when the building has no items due for consumption or the
            // new state is Full. The new state is stored either way, so a later call with the same
            // result announces nothing.
            if (building.dueForConsumptionItems.Count == 0 || state == SatisfactionState.Full)
            {
                building.AddEvent(EntityEvent.Type.ResidenceSatisfactionChange, 0);
                if (onSatisfactionChanged != null)
                {
                    onSatisfactionChanged(state);
                }
            }
        }
    }

    public float GetAmount(Item.Category itemCategory)
    {
        // The dictionary indexer throws KeyNotFoundException when no need has this category; the
        // ItemID overload behaves the same way.
        return activeNeedCategoryDict[itemCategory].GetAmount();
    }

    public float GetAmount(ItemID itemTypeId)
    {
        return activeNeedItemDict[itemTypeId].GetAmount();
    }

    public float GetEnergyGenerated()
    {
        var energyAmount = 0f;

        for (var i = 0; i < activeNeedCount; i++)
        {
            var need = activeNeeds[i];

            // Each need adds its potential scaled by its level capped at 1, so a need at level 0
            // adds nothing.
            energyAmount += need.energyPotential * need.GetUseableAmount();
        }

        return energyAmount;
    }

    public float GetEnergyGeneratedFactor()
    {
        var energyAmount = 0f;
        var energyPotential = 0f;

        for (var i = 0; i < activeNeedCount; i++)
        {
            var need = activeNeeds[i];

            energyAmount += need.energyPotential * need.GetUseableAmount();
            energyPotential += need.energyPotential;
        }

        // Share of the total potential currently delivered. When the total potential is zero, this
        // float division gives NaN.
        return energyAmount / energyPotential;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Saves the need list and the combined state before the base data; Deserialise reads them
        // back in this order.
        offset = DataEncoder.EncodeList(activeNeeds, buffer, offset);
        offset = DataEncoder.Encode(state, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out activeNeeds, buffer, offset);
        offset = DataEncoder.Decode(out state, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}

/// <summary>
/// Compares satisfaction states by value and hashes each as its integer value.
/// </summary>
public class BuildingActiveNeedsDataSatisfactionStateComparer : IEqualityComparer<BuildingActiveNeedsData.SatisfactionState>
{
    public static BuildingActiveNeedsDataSatisfactionStateComparer instance = new BuildingActiveNeedsDataSatisfactionStateComparer();

    public bool Equals(BuildingActiveNeedsData.SatisfactionState x, BuildingActiveNeedsData.SatisfactionState y)
    {
        return x == y;
    }

    public int GetHashCode(BuildingActiveNeedsData.SatisfactionState x)
    {
        return (int)x;
    }
}
