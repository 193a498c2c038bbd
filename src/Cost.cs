/// <summary>
/// Describes an item quantity that must be paid, with helpers to copy cost lists, check costs
/// against a building's incoming storage, consume items from that storage, raise item demands and
/// save costs as binary data. RunningCost lists wrap cloned costs so that changes to them don't
/// reach the source list. Serialise and Deserialise use the same field order.
/// </summary>
public class Cost : ISerialisable {
    /// <summary>
    /// Left out of JSON, but still written and read by Serialise and Deserialise.
    /// </summary>
    [Newtonsoft.Json.JsonIgnoreAttribute]
    public Cost.Type type;
    public ItemID itemTypeId;
    public int quantity;
    public static bool CheckCost(Player player, Cost cost) {
        return false;
    }

    public Cost Clone() {
        return new Cost() {type = this.type, itemTypeId = this.itemTypeId, quantity = this.quantity};
    }

    /// <summary>
    /// Each element is cloned, so the new list shares no Cost objects with the input. An empty
    /// input gives an empty list.
    /// </summary>
    public static System.Collections.Generic.List<Cost> CloneCosts(System.Collections.Generic.List<Cost> costs) {
        System.Collections.Generic.List<Cost> list = new System.Collections.Generic.List<Cost>();
        for(int i = 0; i < costs.Count; i++) {
            list.Add(costs[i].Clone());
        }

        return list;
    }

    public static System.Collections.Generic.List<RunningCost> CreateRunningCosts(System.Collections.Generic.List<Cost> costs) {
        System.Collections.Generic.List<RunningCost> list = new System.Collections.Generic.List<RunningCost>();
        for(int i = 0; i < costs.Count; i++) {
            // Every RunningCost gets its own clone of the cost.
            list.Add(new RunningCost() {cost = costs[i].Clone()});
        }

        return list;
    }

    public static System.Collections.Generic.List<RunningCost> CreateRunningCosts(System.Collections.Generic.List<BuildingProductionRequirement> requirements) {
        System.Collections.Generic.List<RunningCost> list = new System.Collections.Generic.List<RunningCost>();
        for(int i = 0; i < requirements.Count; i++) {
            // type is not set here, so it keeps the enum default, ITEM.
            list.Add(new RunningCost() {cost = new Cost() {itemTypeId = requirements[i].itemTypeId, quantity = requirements[i].amount}});
        }

        return list;
    }

    public static bool HasCosts(Player player, System.Collections.Generic.List<Cost> costs) {
        foreach(Cost current in costs) {
            if(!Cost.CheckCost(player, current)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The result of each SpendCost is ignored, so a cost that could not be fully paid does not
    /// stop the costs after it.
    /// </summary>
    public static void SpendCosts(Player player, Building building, System.Collections.Generic.List<Cost> costs, string message) {
        foreach(Cost current in costs) {
            Cost.SpendCost(player, building, current, message);
        }
    }

    /// <summary>
    /// Walks the incoming storage from the end and consumes matching items until quantity is
    /// reached. With a quantity of 3 and two matching items, both are consumed, remaining ends at
    /// 1, and the result is false. Items consumed before a shortfall are not given back.
    /// </summary>
    private static bool SpendCost(Player player, Building building, Cost cost, string message) {
        if(cost.type == Cost.Type.ITEM) {
            int remaining = cost.quantity;
            ReusableData.tempItems.Clear();
            building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
            int i = ReusableData.tempItems.Count;
            while(i-- > 0 && remaining > 0) {
                Item item = ReusableData.tempItems[i];
                if(item.typeId == cost.itemTypeId) {
                    building.ConsumeItem(item);
                    remaining--;
                }
            }

            if(remaining == 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only for ITEM costs whose stored amount is at least the quantity. For example, 5 stored
    /// against a cost of 3 passes, and 2 stored against 3 fails.
    /// </summary>
    public static bool CheckCost(Building building, Cost cost) {
        return cost.type == Cost.Type.ITEM && !(building.incomingStorageData.GetStoredAmountOfItem(cost.itemTypeId) < cost.quantity);
    }

    /// <summary>
    /// An empty list gives true, and the first unmet cost gives false.
    /// </summary>
    public static bool HasCosts(Building building, System.Collections.Generic.List<Cost> costs) {
        foreach(Cost current in costs) {
            if(!Cost.CheckCost(building, current)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds up quantities across all entries whatever their item; costs of 3 and 2 give 5.
    /// </summary>
    public static int GetTotalAmount(System.Collections.Generic.List<Cost> costs) {
        int total = 0;
        for(int i = costs.Count - 1; i >= 0; i--) {
            total += costs[i].quantity;
        }

        return total;
    }

    /// <summary>
    /// Raises one demand to the building's owner for each entry, with the full quantity of that
    /// entry.
    /// </summary>
    public static void DemandCosts(Building building, System.Collections.Generic.List<Cost> costs, ItemDemandBase.SourceType sourceType) {
        for(int i = costs.Count - 1; i >= 0; i--) {
            Cost cost = costs[i];
            building.ownerData.owner.DemandItem(building, cost.itemTypeId, cost.quantity, sourceType, -1);
        }
    }

    /// <summary>
    /// Builds text such as "3x &lt;name&gt;, 2x &lt;name&gt;". The separator goes after every entry
    /// except the last, and an empty list gives "".
    /// </summary>
    public static string GetDebugText(System.Collections.Generic.List<Cost> costs) {
        string text = "";
        for(int i = 0; i < costs.Count; i++) {
            Cost cost = costs[i];
            if(cost.type == Cost.Type.ITEM) {
                text = text + cost.quantity.ToString() + "x " + cost.itemTypeId.ToName();
            }

            if(i != costs.Count - 1) {
                text += ", ";
            }
        }

        return text;
    }

    public override string ToString() {
        return string.Format("(quantity:{0}x {1}", this.quantity, this.itemTypeId);
    }

    /// <summary>
    /// Writes type as a byte, then itemTypeId, then quantity; Deserialise reads them back in this
    /// order.
    /// </summary>
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode((byte)this.type, buffer, offset);
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.quantity, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        byte typeByte;
        offset = DataEncoder.Decode(out typeByte, buffer, offset);
        this.type = (Cost.Type)typeByte;
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.quantity, buffer, offset);
        return offset;
    }

    /// <summary>
    /// ITEM is the only kind of cost, and the item-based methods here check for it.
    /// </summary>
    public enum Type {
        ITEM,

    }
}
