
/// <summary>
/// Shared state and save format for a building's request for items: how many are still wanted, the
/// source type, the creation tick and the urgency. Subclasses identify themselves with byteTypeId,
/// whose values match the Type enum (0 base, 1 item type, 2 category). Subclasses decrement amount
/// in OnSourcedItem before this class asks the building to rerank urgencies, and amount and urgency
/// changes are broadcast through events. Loading takes two steps: Deserialise stores only the
/// building uid, and OnPostDeserialise turns it into the Building reference.
/// </summary>
public class ItemDemandBase : IExtSerialisable, ISerialisable
{
    public enum Type
    {
        None,
        Item_Type,
        Item_Category
    }

    public enum SourceType
    {
        Construction,
        Production,
        Residents_Active_Needs,
        Research,
        Upgrade,
        Military,
        Boat_Construction,
        Expedition,
        Train_Construction,
        Trade,
        Fuel,
        Repair,
        Storage,
        Market_Contracts,
        Road_Bridge_Construction,
        Team_Storage,
        Resource_Exchange,
        None = 255
    }
    
    public int createdTick;
    public ItemDemandBase.SourceType sourceType;

    public Building sourcingBuilding;
    public int ppSourceUId;

    public int amount;

    public bool isAffectedByFlagRule;

    /// <summary>
    /// -1 is the unset value, and a loaded 0 is mapped back to it in OnPostDeserialise.
    /// </summary>
    public int checkTick = -1;

    public ItemDemandUrgency urgency = ItemDemandUrgency.DEFAULT;

    public Player player;

    /// <summary>
    /// Type tag for saved data; the setter ignores writes, so each subclass keeps its fixed value.
    /// </summary>
    public virtual byte byteTypeId
    {
        get { return 0; }
        set { }
    }

    public event System.Action<ItemDemandBase> onAmountChanged;
    public event System.Action<ItemDemandBase> onUrgencyChanged;

    public virtual void OnPostDeserialise()
    {
        // Resolves the uid that Deserialise read, so the building must already be loaded for the
        // lookup to find it.
        sourcingBuilding = Game.instance.GetEntityByUId<Building>(ppSourceUId);
        if (checkTick == 0)
        {
            checkTick = -1;
        }
    }

    public EntityStorageData GetSourcingBuildingStorageData()
    {
        // The source type picks the storage that the demanded items go into.
        // HasRoomAtSourcingBuilding uses the same mapping, so keep both switches in step.
        switch (sourceType)
        {
            case ItemDemandBase.SourceType.Construction:
            case ItemDemandBase.SourceType.Upgrade:
                return sourcingBuilding.constructionIncomingStorageData;
            case ItemDemandBase.SourceType.Storage:
                return sourcingBuilding.temporaryStorageData;
            case ItemDemandBase.SourceType.Expedition:
                return sourcingBuilding.harbourExpeditionStorageData;
            default:
                return sourcingBuilding.incomingStorageData;
        }
    }

    public void SetAmount(int newAmount)
    {
        amount = newAmount;
        if (onAmountChanged != null)
        {
            onAmountChanged(this);
        }
    }

    public void ChangeAmount(int change)
    {
        // The change may be negative; subclasses pass -1 for each sourced item.
        amount = change + amount;
        if (this.onAmountChanged != null)
        {
            this.onAmountChanged(this);
        }
    }

    public void ChangeUrgency(ItemDemandUrgency urgency)
    {
        // Setting the urgency it already has does nothing, so neither the building nor the
        // listeners are told twice.
        if (this.urgency != urgency)
        {
            this.urgency = urgency;
            sourcingBuilding.OnItemDemandUrgencyChanged(this);
            if (this.onUrgencyChanged != null)
            {
                this.onUrgencyChanged(this);
            }
        }
    }

    public virtual void OnSourcedItem(Item item)
    {
        // Reranks only while items are still wanted. With amount 3, a sourced item leaves 2 and
        // triggers UpdateItemDemandsUrgency, but the item that brings it to 0 does not.
        if (amount > 0)
        {
            sourcingBuilding.UpdateItemDemandsUrgency();
        }
    }

    public bool HasRoomAtSourcingBuilding()
    {
        // A missing storage counts as having room; only an existing storage that is full returns
        // false.
        switch (sourceType)
        {
            case ItemDemandBase.SourceType.Construction:
            case ItemDemandBase.SourceType.Upgrade:
                // Check constructionIncoming
                if (sourcingBuilding.constructionIncomingStorageData != null &&
                    !sourcingBuilding.constructionIncomingStorageData.HasRoom())
                    return false;
                break;
            
            case ItemDemandBase.SourceType.Storage:
                // Check temporaryStorage
                if (sourcingBuilding.temporaryStorageData != null &&
                    !sourcingBuilding.temporaryStorageData.HasRoom())
                    return false;
                break;
            
            case ItemDemandBase.SourceType.Expedition:
                if (sourcingBuilding.harbourExpeditionStorageData != null &&
                    !sourcingBuilding.harbourExpeditionStorageData.HasRoom())
                    return false;
                break;

            default:
                if (sourcingBuilding.incomingStorageData != null &&
                    !sourcingBuilding.incomingStorageData.HasRoom())
                    return false;
                break;
        }
        return true;
    }

    public virtual void Complete()
    {
    }

    public int GetLifetime()
    {
        // Ticks since creation: created at 100 and read at 160 gives 60.
        return Game.instance.gameTick - createdTick;
    }

    public virtual int Serialise(byte[] buffer, int offset)
    {
        // The field order is the save format and must match Deserialise: source type, created
        // tick, check tick, building uid, amount, urgency, then the flag.
        offset = DataEncoder.Encode(sourceType, buffer, offset);
        offset = DataEncoder.Encode(createdTick, buffer, offset);
        offset = DataEncoder.Encode(checkTick, buffer, offset);
        offset = DataEncoder.Encode(sourcingBuilding.uid, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        offset = DataEncoder.Encode(urgency, buffer, offset);
        
        offset = DataEncoder.Encode(isAffectedByFlagRule, buffer, offset);
        
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out sourceType, buffer, offset);
        offset = DataEncoder.Decode(out createdTick, buffer, offset);
        offset = DataEncoder.Decode(out checkTick, buffer, offset);
        // Only the uid is stored here; sourcingBuilding stays unresolved until OnPostDeserialise.
        offset = DataEncoder.Decode(out ppSourceUId, buffer, offset);
        offset = DataEncoder.Decode(out amount, buffer, offset);
        offset = DataEncoder.Decode(out urgency, buffer, offset);

        // Bundles below version 357 don't carry this flag, so for them it stays false.
        if (Game.instance.currentBundleVersion >= 357)
        {
            offset = DataEncoder.Decode(out isAffectedByFlagRule, buffer, offset);
        }

        return offset;
    }
}
