/*
 * Holds the per-stop state that a transport boat or train keeps for one building: its outgoing
 * transport connections, the buildings reached through them, and item transport rules. Rules live
 * in two blacklists and two nullable whitelists. Each rule change refreshes two lookup caches,
 * raises onTransportRulesUpdated and notifies the boat and train. References are saved as uids and
 * resolved by OnPostDeserialise or OnProcess after Deserialise, which reads fields in exactly the
 * order Serialise writes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VehicleStop : ISerialisable
{
    /// <summary>
    /// Identifier set by OnCreation or Deserialise and copied by Clone.
    /// </summary>
    public int uid;
    private TransportBoat boat;
    private Train train;

    /// <summary> The building which this vehicle stop occupies </summary>
    public Building building { get; private set; }
    /// <summary>
    /// Stays -1 until Deserialise runs; OnPostDeserialise and OnProcess look the building up only
    /// when it is above -1.
    /// </summary>
    private int ppBuildingUId = -1;

    public List<TransportConnection> outgoingTransportConnections = new List<TransportConnection>();
    /// <summary>
    /// Connection uids from Deserialise; empty by default, so the resolve loops do nothing for a
    /// stop that was never loaded.
    /// </summary>
    private int[] ppOutgoingTransportConnectionUIds = new int[0];

    /// <summary>
    /// End buildings of the outgoing connections, filled by AddTransportConnection or from saved
    /// uids.
    /// </summary>
    public HashSet<Building> subsequentBuildingStopsHash = new HashSet<Building>();
    private HashSet<int> ppSubsequentBuildingStopsUIds = new HashSet<int>();

    /// <summary>
    /// Starts at -1; in this class it is only saved and loaded.
    /// </summary>
    private int lastDockedTick = -1;

    /// <summary>
    /// Raised after every AddTransportRule and RemoveTransportRule call, before the boat and train
    /// are notified.
    /// </summary>
    public event System.Action<VehicleStop> onTransportRulesUpdated;

    /// <summary> Hashes for each rule </summary>
    public HashSet<ItemID> bannedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
    /// <summary>
    /// Items banned except for storage; _ALL_ITEMS in here applies that ban to every item.
    /// </summary>
    public HashSet<ItemID> bannedExceptStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
    /// <summary>
    /// Whitelists stay null until a whitelist rule is added, and null means no whitelist applies;
    /// RemoveTransportRule sets them back to null once they are empty.
    /// </summary>
    public HashSet<ItemID> allowedFullItemTypeIds = null;
    public HashSet<ItemID> allowedOnlyStorageItemTypeIds = null;

    /// <summary> Hashes for quick lookup results </summary>
    public HashSet<ItemID> doesntAcceptItemAtAllHash = new HashSet<ItemID>(ItemIDComparer.instance);
    /// <summary>
    /// Both caches are refreshed only for the changed item and for _ALL_ITEMS, so entries for other
    /// items keep whatever was computed earlier.
    /// </summary>
    public HashSet<ItemID> isBannedExceptForStorageHash = new HashSet<ItemID>(ItemIDComparer.instance);

    /// <summary>
    /// Stores whichever of boat and train is given; rule changes notify each one that is not null.
    /// </summary>
    public void OnCreation(int uid, TransportBoat boat, Train train, Building building)
    {
        this.uid = uid;
        this.building = building;
        this.boat = boat;
        this.train = train;
    }

    /// <summary>
    /// Resolves the saved uids after Deserialise. Connections are looked up through the boat's
    /// owner and then the train's, so when both are given the train's result replaces the boat's;
    /// uids that resolve to nothing are dropped.
    /// </summary>
    public void OnPostDeserialise(TransportBoat boat, Train train)
    {
        // Only user ppBuildingUId if ppBuildingUId is valid.
        // If it's not valid, then building should already be valid from being drag-deserialised
        if (ppBuildingUId > -1)
        {
            building = Game.instance.GetEntityByUId<Building>(ppBuildingUId);
        }

        if (building == null)
        {
            Debug.LogErrorFormat("NULL building: {0}, boat: {1}, train: {2}", building, boat, train);
        }

        this.boat = boat;
        this.train = train;

        // Add transport connections where possible
        foreach (int transportConnectionUId in ppOutgoingTransportConnectionUIds)
        {
            TransportConnection transportConnection = null;

            if (boat != null)
            {
                transportConnection = boat.ownerData.owner.GetTransportConnection(transportConnectionUId);
            }

            if (train != null)
            {
                transportConnection = train.ownerData.owner.GetTransportConnection(transportConnectionUId);
            }

            if (transportConnection != null)
            {
                this.outgoingTransportConnections.Add(transportConnection);
            }
        }

        // Add subsequent building stops, aka. belongs to a transport connection
        foreach (int stopBuildingUId in ppSubsequentBuildingStopsUIds)
        {
            Building stopBuilding = Game.instance.GetEntityByUId<Building>(stopBuildingUId);
            if (stopBuilding != null)
            {
                this.subsequentBuildingStopsHash.Add(stopBuilding);
            }
        }

        // Process whitelist/blacklist state after deserialisation, as it may get confused
        if (allowedFullItemTypeIds != null && allowedFullItemTypeIds.Remove(ItemID._ALL_ITEMS))
        {
            // Whitelist is empty/invalid with ANY items, set to null as it is not used.
            if (allowedFullItemTypeIds.Count == 0)
            {
                // Example: a saved whitelist {_ALL_ITEMS, A} becomes {A}, while {_ALL_ITEMS} alone
                // ends empty and becomes null, so no whitelist applies.
                allowedFullItemTypeIds = null;
            }
        }
    }

    /// <summary>
    /// Resolves the same saved uids as OnPostDeserialise but finds connections through the
    /// building's owner, so building must already be set or resolvable here; it does not set boat
    /// or train or clean the whitelist.
    /// </summary>
    public void OnProcess()
    {
        // Only user ppBuildingUId if ppBuildingUId is valid.
        // If it's not valid, then building should already be valid from being drag-deserialised
        if (ppBuildingUId > -1)
        {
            building = Game.instance.GetEntityByUId<Building>(ppBuildingUId);
        }

        // Add transport connections where possible
        foreach (int transportConnectionUId in ppOutgoingTransportConnectionUIds)
        {
            TransportConnection transportConnection = building.ownerData.owner.GetTransportConnection(transportConnectionUId);

            if (transportConnection != null)
            {
                this.outgoingTransportConnections.Add(transportConnection);
            }
        }

        // Add subsequent building stops, aka. belongs to a transport connection
        foreach (int stopBuildingUId in ppSubsequentBuildingStopsUIds)
        {
            Building stopBuilding = Game.instance.GetEntityByUId<Building>(stopBuildingUId);
            if (stopBuilding != null)
            {
                this.subsequentBuildingStopsHash.Add(stopBuilding);
            }
        }
    }

    /// <summary>
    /// Destroys each outgoing connection through the building's owner, walking the list from its
    /// end backwards.
    /// </summary>
    public void OnDestroy()
    {
        int i = outgoingTransportConnections.Count;
        while (i-- > 0)
        {
            building.ownerData.owner.DestroyTransportConnection(outgoingTransportConnections[i], TransportConnectionRemovalSource.VEHICLE);
        }
    }

    #region Vehicle-Stop Transport Connections

    /// <summary>
    /// Records the connection together with its end building, so subsequentBuildingStopsHash holds
    /// the destination of every added connection.
    /// </summary>
    public void AddTransportConnection(TransportConnection transportConnection)
    {
        outgoingTransportConnections.Add(transportConnection);
        subsequentBuildingStopsHash.Add(transportConnection.GetEndBuilding());
    }

    public void RemoveTransportConnection()
    {
    }

    #endregion Vehicle-Stop Transport Connections

    #region Vehicle Rules for Stops

    /// <summary>
    /// Adds one item to the set for the rule type. _ALL_ITEMS first clears that set, so the set
    /// ends as {_ALL_ITEMS}. Either blacklist rule drops both whitelists to null, while whitelist
    /// rules leave the blacklists as they are.
    /// </summary>
    public void AddTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        switch (transportRuleType)
        {
            case TransportRuleType.BLACKLIST_FULL:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    bannedFullItemTypeIds.Clear();
                }
                bannedFullItemTypeIds.Add(itemTypeId);

                // Remove any rules that will conflict with this one
                allowedFullItemTypeIds = null;
                allowedOnlyStorageItemTypeIds = null;

                break;
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    bannedExceptStorageItemTypeIds.Clear();
                }
                bannedExceptStorageItemTypeIds.Add(itemTypeId);

                // Remove any rules that will conflict with this one
                allowedFullItemTypeIds = null;
                allowedOnlyStorageItemTypeIds = null;

                break;
            case TransportRuleType.WHITELIST_FULL:
                // Initialise an empty whitelist
                if (allowedFullItemTypeIds == null)
                {
                    allowedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
                }

                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    allowedFullItemTypeIds.Clear();
                }

                allowedFullItemTypeIds.Add(itemTypeId);
                break;
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                // Initialise an empty whitelist
                if (allowedOnlyStorageItemTypeIds == null)
                {
                    allowedOnlyStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
                }

                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    allowedOnlyStorageItemTypeIds.Clear();
                }

                allowedOnlyStorageItemTypeIds.Add(itemTypeId);
                break;
        }

        // Update hashes, set to false early to account for the "ANY" checks
        UpdateAcceptAtAll(itemTypeId);
        // Example: a BLACKLIST_FULL rule for item A with no whitelists adds A to
        // doesntAcceptItemAtAllHash and removes _ALL_ITEMS from it, since only A is banned.
        UpdateAcceptAtAll(ItemID._ALL_ITEMS);

        UpdateIsBannedExceptForStorage(itemTypeId);
        UpdateIsBannedExceptForStorage(ItemID._ALL_ITEMS);

        // Callback
        if (this.onTransportRulesUpdated != null)
        {
            this.onTransportRulesUpdated(this);
        }

        // The boat and train are notified after the event's subscribers.
        if (boat != null)
        {
            boat.OnTransportRulesUpdated(this);
        }

        if (train != null)
        {
            train.OnTransportRulesUpdated(this);
        }
    }

    /// <summary>
    /// Mirrors AddTransportRule. _ALL_ITEMS clears the set for the rule type, a whitelist left
    /// empty returns to null, and removing a blacklist entry restores no whitelist. Unlike adding,
    /// it also asks the building's owner to recheck all item exports.
    /// </summary>
    public void RemoveTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        switch (transportRuleType)
        {
            case TransportRuleType.BLACKLIST_FULL:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    bannedFullItemTypeIds.Clear();
                }
                bannedFullItemTypeIds.Remove(itemTypeId);

                break;

            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    bannedExceptStorageItemTypeIds.Clear();
                }
                bannedExceptStorageItemTypeIds.Remove(itemTypeId);

                break;

            case TransportRuleType.WHITELIST_FULL:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    allowedFullItemTypeIds.Clear();
                }
                allowedFullItemTypeIds.Remove(itemTypeId);

                // Reset whitelist if empty
                if (allowedFullItemTypeIds.Count == 0)
                {
                    allowedFullItemTypeIds = null;
                }

                break;

            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    allowedOnlyStorageItemTypeIds.Clear();
                }
                allowedOnlyStorageItemTypeIds.Remove(itemTypeId);

                // Reset whitelist if empty
                if (allowedOnlyStorageItemTypeIds.Count == 0)
                {
                    allowedOnlyStorageItemTypeIds = null;
                }

                break;
        }

        // Update hashes
        UpdateAcceptAtAll(itemTypeId);
        UpdateAcceptAtAll(ItemID._ALL_ITEMS);

        UpdateIsBannedExceptForStorage(itemTypeId);
        UpdateIsBannedExceptForStorage(ItemID._ALL_ITEMS);

        // Called only after both caches have been refreshed for this change.
        building.ownerData.owner.RecheckAllItemExports();
        // Callback
        if (this.onTransportRulesUpdated != null)
        {
            this.onTransportRulesUpdated(this);
        }

        if (boat != null)
        {
            boat.OnTransportRulesUpdated(this);
        }

        if (train != null)
        {
            train.OnTransportRulesUpdated(this);
        }
    }

    /// <summary>
    /// Computes the answer from the rule sets on each call instead of reading
    /// doesntAcceptItemAtAllHash.
    /// </summary>
    public bool DoesAcceptAtAll(ItemID itemTypeId)
    {
        return _DoesAcceptAtAll(itemTypeId);
    }

    private void UpdateAcceptAtAll(ItemID itemTypeId)
    {
        if (!_DoesAcceptAtAll(itemTypeId))
        {
            doesntAcceptItemAtAllHash.Add(itemTypeId);
        }
        else
        {
            doesntAcceptItemAtAllHash.Remove(itemTypeId);
        }
    }

    /// <summary>
    /// Refuses an item if it or _ALL_ITEMS is fully blacklisted, or if any whitelist exists and the
    /// item is in neither one. For example, full whitelist {A} with storage whitelist {B} accepts A
    /// and B and refuses C. Storage-only bans never affect this answer, and whitelists match by
    /// exact item, so a whitelist holding just _ALL_ITEMS refuses every other item.
    /// </summary>
    private bool _DoesAcceptAtAll(ItemID itemTypeId)
    {
        if (bannedFullItemTypeIds.Contains(itemTypeId))
        {
            return false;
        }

        if (bannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return false;
        }

        if (allowedFullItemTypeIds != null)
        {
            if (!allowedFullItemTypeIds.Contains(itemTypeId) && !(allowedOnlyStorageItemTypeIds != null && allowedOnlyStorageItemTypeIds.Contains(itemTypeId)))
            {
                return false;
            }
        }
        else if (allowedOnlyStorageItemTypeIds != null)
        {
            if (!allowedOnlyStorageItemTypeIds.Contains(itemTypeId) && !(allowedFullItemTypeIds != null && allowedFullItemTypeIds.Contains(itemTypeId)))
            {
                return false;
            }
        }

        return true;
    }

    public bool IsBannedExceptForStorage(ItemID itemTypeId)
    {
        return _IsBannedExceptForStorage(itemTypeId);
    }

    private void UpdateIsBannedExceptForStorage(ItemID itemTypeId)
    {
        if (_IsBannedExceptForStorage(itemTypeId))
        {
            isBannedExceptForStorageHash.Add(itemTypeId);
        }
        else
        {
            isBannedExceptForStorageHash.Remove(itemTypeId);
        }
    }

    /// <summary>
    /// True when the item or _ALL_ITEMS is banned except for storage, or when the item is on the
    /// storage-only whitelist; the full blacklist and full whitelist are not consulted.
    /// </summary>
    private bool _IsBannedExceptForStorage(ItemID itemTypeId)
    {
        if (bannedExceptStorageItemTypeIds.Contains(itemTypeId))
        {
            return true;
        }

        if (bannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return true;
        }

        if (allowedOnlyStorageItemTypeIds != null && allowedOnlyStorageItemTypeIds.Contains(itemTypeId))
        {
            return true;
        }

        return false;
    }

    /// <summary> Checks if there is any rule that pertains to a given item type </summary>
    public bool HasRuleFor(ItemID itemTypeId)
    {
        // Blacklists count only when they hold this item or _ALL_ITEMS, but any existing whitelist
        // counts as a rule for every item, even one it does not list.
        if (bannedExceptStorageItemTypeIds.Contains(itemTypeId) || bannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS)) { return true; }
        if (bannedFullItemTypeIds.Contains(itemTypeId) || bannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS)) { return true; }
        if (allowedFullItemTypeIds != null) { return true; }
        if (allowedOnlyStorageItemTypeIds != null) { return true; }

        return false;
    }

    #endregion Vehicle Rules for Stops

    /// <summary>
    /// Copies uid, building and every rule and cache set into new sets with the same comparer, so
    /// rule edits on the clone leave this stop's sets untouched. Boat, train, connections,
    /// subsequent stops and lastDockedTick are not copied, and the clone's event starts with no
    /// subscribers.
    /// </summary>
    public VehicleStop Clone()
    {
        return new VehicleStop()
        {
            uid = this.uid,
            building = this.building,

            bannedFullItemTypeIds = new HashSet<ItemID>(this.bannedFullItemTypeIds, ItemIDComparer.instance),
            bannedExceptStorageItemTypeIds = new HashSet<ItemID>(this.bannedExceptStorageItemTypeIds, ItemIDComparer.instance),
            allowedFullItemTypeIds = this.allowedFullItemTypeIds != null ? new HashSet<ItemID>(this.allowedFullItemTypeIds, ItemIDComparer.instance) : null,
            allowedOnlyStorageItemTypeIds = this.allowedOnlyStorageItemTypeIds != null ? new HashSet<ItemID>(this.allowedOnlyStorageItemTypeIds, ItemIDComparer.instance) : null,

            doesntAcceptItemAtAllHash = new HashSet<ItemID>(this.doesntAcceptItemAtAllHash, ItemIDComparer.instance),
            isBannedExceptForStorageHash = new HashSet<ItemID>(this.isBannedExceptForStorageHash, ItemIDComparer.instance)
        };
    }

    public override string ToString()
    {
        // Placeholders are out of order: {2} is uid, {0} the building or [null], and {1} the saved
        // building uid.
        return ReusableData.FormatString("VehicleStop[{2}] - building:{0}, ppBuildingUId:{1}", building == null ? "[null]" : building.ToString(), ppBuildingUId, uid);
    }

    #region Serialisation

    /// <summary>
    /// Writes the fields in a fixed order that Deserialise reads back one for one: uid, building,
    /// connections, subsequent stops, lastDockedTick, both blacklists, both nullable whitelists,
    /// then both caches.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.uid, buffer, offset);

        offset = DataEncoder.EncodeEntity(this.building, buffer, offset);
        offset = DataEncoder.EncodeTransportConnections(this.outgoingTransportConnections, buffer, offset);
        // References go out as uids, so after loading, OnPostDeserialise or OnProcess must turn
        // them back into objects.
        offset = DataEncoder.EncodeEntities(this.subsequentBuildingStopsHash, buffer, offset);

        offset = DataEncoder.Encode(this.lastDockedTick, buffer, offset);

        offset = DataEncoder.Encode(this.bannedFullItemTypeIds, buffer, offset);
        offset = DataEncoder.Encode(this.bannedExceptStorageItemTypeIds, buffer, offset);
        offset = DataEncoder.EncodeNullable(this.allowedFullItemTypeIds, buffer, offset);
        offset = DataEncoder.EncodeNullable(this.allowedOnlyStorageItemTypeIds, buffer, offset);
        offset = DataEncoder.Encode(this.doesntAcceptItemAtAllHash, buffer, offset);
        offset = DataEncoder.Encode(this.isBannedExceptForStorageHash, buffer, offset);

        return offset;
    }

    /// <summary>
    /// Reads references only into the pp fields; building, outgoingTransportConnections and
    /// subsequentBuildingStopsHash are filled later by OnPostDeserialise or OnProcess.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out uid, buffer, offset);

        offset = DataEncoder.DecodeEntity(out ppBuildingUId, buffer, offset);
        offset = DataEncoder.DecodeTransportConnections(out ppOutgoingTransportConnectionUIds, buffer, offset);
        offset = DataEncoder.DecodeEntities(out ppSubsequentBuildingStopsUIds, buffer, offset);

        offset = DataEncoder.Decode(out lastDockedTick, buffer, offset);


        offset = DataEncoder.Decode(out bannedFullItemTypeIds, buffer, offset);
        offset = DataEncoder.Decode(out bannedExceptStorageItemTypeIds, buffer, offset);
        offset = DataEncoder.DecodeNullable(out allowedFullItemTypeIds, buffer, offset);
        offset = DataEncoder.DecodeNullable(out allowedOnlyStorageItemTypeIds, buffer, offset);
        // The caches are restored as saved rather than recomputed from the rules.
        offset = DataEncoder.Decode(out doesntAcceptItemAtAllHash, buffer, offset);
        offset = DataEncoder.Decode(out isBannedExceptForStorageHash, buffer, offset);

        return offset;
    }

    #endregion Serialisation
}
