/*
 * Carries a boat's edited list of vehicle stops as plain data rather than as live objects. The
 * constructor reduces each stop to its uid, the uid of its building and copies of its item-id
 * sets. Serialise and Deserialise move the boat uid and those records through a byte buffer.
 * Process then resolves the boat and each building by uid, rebuilds new VehicleStop objects from
 * the records, and returns the result of the boat's ConfirmModifyingVehicleStops.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConfirmBoatModifiedVehicleStops2UserCommand : UserCommand
{
    /// <summary>
    /// Snapshot of one stop built only from uids and item-id sets, so it can be encoded without the
    /// stop or building objects; Serialise and Deserialise must list the fields in the same order.
    /// </summary>
    private class VehicleStopRef : ISerialisable
    {
        public int uid;
        public int buildingUId;
        public HashSet<ItemID> bannedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
        public HashSet<ItemID> bannedExceptStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
        /// <summary>
        /// The two allowed sets stay null unless the source stop had them, unlike the other four
        /// sets, which start empty through their initializers.
        /// </summary>
        public HashSet<ItemID> allowedFullItemTypeIds;
        public HashSet<ItemID> allowedOnlyStorageItemTypeIds;
        public HashSet<ItemID> doesntAcceptItemAtAllHash = new HashSet<ItemID>(ItemIDComparer.instance);
        public HashSet<ItemID> isBannedExceptForStorageHash = new HashSet<ItemID>(ItemIDComparer.instance);
        /// <summary>
        /// Writes each field at the running offset and returns the offset just past the last one,
        /// so the caller can continue encoding from there; the two allowed sets use the nullable
        /// encoder because they may be null.
        /// </summary>
        public int Serialise(byte[] buffer, int offset)
		{
			offset = DataEncoder.Encode(uid, buffer, offset);
			offset = DataEncoder.Encode(buildingUId, buffer, offset);
			offset = DataEncoder.Encode(bannedFullItemTypeIds, buffer, offset);
			offset = DataEncoder.Encode(bannedExceptStorageItemTypeIds, buffer, offset);
			offset = DataEncoder.EncodeNullable(allowedFullItemTypeIds, buffer, offset);
			offset = DataEncoder.EncodeNullable(allowedOnlyStorageItemTypeIds, buffer, offset);
			offset = DataEncoder.Encode(doesntAcceptItemAtAllHash, buffer, offset);
			offset = DataEncoder.Encode(isBannedExceptForStorageHash, buffer, offset);
			return offset;
		}

		/// <summary>
		/// Reads fields in exactly the order Serialise wrote them; changing the order in only one
		/// of the two methods would shift every later field.
		/// </summary>
		public int Deserialise(byte[] buffer, int offset)
		{
			offset = DataEncoder.Decode(out uid, buffer, offset);
			offset = DataEncoder.Decode(out buildingUId, buffer, offset);
			offset = DataEncoder.Decode(out bannedFullItemTypeIds, buffer, offset);
			offset = DataEncoder.Decode(out bannedExceptStorageItemTypeIds, buffer, offset);
			offset = DataEncoder.DecodeNullable(out allowedFullItemTypeIds, buffer, offset);
			offset = DataEncoder.DecodeNullable(out allowedOnlyStorageItemTypeIds, buffer, offset);
			offset = DataEncoder.Decode(out doesntAcceptItemAtAllHash, buffer, offset);
			offset = DataEncoder.Decode(out isBannedExceptForStorageHash, buffer, offset);
			return offset;
		}
    }

    private List<VehicleStopRef> vehicleStopRefs;

    private int boatUId;

    /// <summary>
    /// The getter returns a fixed id and the setter discards any value assigned to it.
    /// </summary>
    public override byte byteTypeId
    {
        get
        {
            return 127;
        }
        set
        {
        }
    }

    /// <summary>
    /// Leaves both fields unset; Deserialise fills them, and until then vehicleStopRefs is null.
    /// </summary>
    public ConfirmBoatModifiedVehicleStops2UserCommand()
    {
    }

    /// <summary>
    /// Each set is copied into a new HashSet with the same comparer, so later edits to the given
    /// stops do not change what this command carries; each stop must have a building, since its uid
    /// is read.
    /// </summary>
    public ConfirmBoatModifiedVehicleStops2UserCommand(TransportBoat boat, List<VehicleStop> vehicleStops)
    {
        this.boatUId = boat.uid;
        this.vehicleStopRefs = new List<VehicleStopRef>();
        foreach (VehicleStop item in vehicleStops)
        {
            VehicleStopRef vehicleStopRef = new VehicleStopRef();
            vehicleStopRef.uid = item.uid;
            vehicleStopRef.buildingUId = item.building.uid;
            vehicleStopRef.bannedFullItemTypeIds = new HashSet<ItemID>(item.bannedFullItemTypeIds, ItemIDComparer.instance);
            vehicleStopRef.bannedExceptStorageItemTypeIds = new HashSet<ItemID>(item.bannedExceptStorageItemTypeIds, ItemIDComparer.instance);
            if (item.allowedFullItemTypeIds != null)
            {
                vehicleStopRef.allowedFullItemTypeIds = new HashSet<ItemID>(item.allowedFullItemTypeIds, ItemIDComparer.instance);
            }
            if (item.allowedOnlyStorageItemTypeIds != null)
            {
                vehicleStopRef.allowedOnlyStorageItemTypeIds = new HashSet<ItemID>(item.allowedOnlyStorageItemTypeIds, ItemIDComparer.instance);
            }
            vehicleStopRef.doesntAcceptItemAtAllHash = new HashSet<ItemID>(item.doesntAcceptItemAtAllHash, ItemIDComparer.instance);
            vehicleStopRef.isBannedExceptForStorageHash = new HashSet<ItemID>(item.isBannedExceptForStorageHash, ItemIDComparer.instance);
            this.vehicleStopRefs.Add(vehicleStopRef);
        }
    }

    public override bool Process()
    {
        // A boat that no longer exists makes the whole command fail before any stop is rebuilt.
        TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        if (entityByUId == null)
        {
            return false;
        }
        List<VehicleStop> list = new List<VehicleStop>();
        foreach (VehicleStopRef vehicleStopRef in this.vehicleStopRefs)
        {
            Building entityByUId2 = Game.instance.GetEntityByUId<Building>(vehicleStopRef.buildingUId);
            // A record whose building no longer resolves is logged and dropped rather than failing
            // the command: with three records and one missing building, two stops reach the boat.
            if (entityByUId2 == null)
            {
                Debug.LogErrorFormat("Building is null for Command[{0}]", new object[] { this.uid });
            }
            else
            {
                VehicleStop vehicleStop = new VehicleStop();
                // Creates a new stop under the recorded uid, with the boat as the second argument
                // and null as the third; the train command passes them the other way round.
                vehicleStop.OnCreation(vehicleStopRef.uid, entityByUId, null, entityByUId2);
                vehicleStop.bannedFullItemTypeIds = new HashSet<ItemID>(vehicleStopRef.bannedFullItemTypeIds, ItemIDComparer.instance);
                vehicleStop.bannedExceptStorageItemTypeIds = new HashSet<ItemID>(vehicleStopRef.bannedExceptStorageItemTypeIds, ItemIDComparer.instance);
                if (vehicleStopRef.allowedFullItemTypeIds != null)
                {
                    vehicleStop.allowedFullItemTypeIds = new HashSet<ItemID>(vehicleStopRef.allowedFullItemTypeIds, ItemIDComparer.instance);
                }
                if (vehicleStopRef.allowedOnlyStorageItemTypeIds != null)
                {
                    vehicleStop.allowedOnlyStorageItemTypeIds = new HashSet<ItemID>(vehicleStopRef.allowedOnlyStorageItemTypeIds, ItemIDComparer.instance);
                }
                vehicleStop.doesntAcceptItemAtAllHash = new HashSet<ItemID>(vehicleStopRef.doesntAcceptItemAtAllHash, ItemIDComparer.instance);
                vehicleStop.isBannedExceptForStorageHash = new HashSet<ItemID>(vehicleStopRef.isBannedExceptForStorageHash, ItemIDComparer.instance);
                list.Add(vehicleStop);
            }
        }
        // The list holds only the stops whose buildings resolved, in record order.
        return entityByUId.ConfirmModifyingVehicleStops(list, false);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Returns null when the boat no longer exists; otherwise it returns the layer the boat's
        // locomotor data currently reports.
        TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        if (entityByUId == null)
        {
            return null;
        }
        return entityByUId.boatLocomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int, string>("{0} - boatUId: {1}, vehicleStops: {2}", base.ToString(), this.boatUId, this.vehicleStopRefs.PrintInlineList<VehicleStopRef>());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // This command's own fields are written before the base fields, and Deserialise reads them
        // back in the same order.
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        offset = DataEncoder.EncodeList<VehicleStopRef>(this.vehicleStopRefs, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        offset = DataEncoder.DecodeList<VehicleStopRef>(out this.vehicleStopRefs, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
