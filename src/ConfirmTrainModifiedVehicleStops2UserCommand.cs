/*
 * Carries a train's edited list of vehicle stops as plain records: the stop uid, the uid of its
 * building, and copies of its item-id sets. After a round trip through Serialise and Deserialise,
 * Process resolves the train and each building by uid. It rebuilds new VehicleStop objects tied to
 * the train and passes them to the train's ConfirmModifyingVehicleStops. GetFocusLayer reads the
 * layer from the train engine's current track.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConfirmTrainModifiedVehicleStops2UserCommand : UserCommand
{
    /// <summary>
    /// Encodable snapshot of one stop that holds no object references; the field order in Serialise
    /// must match Deserialise.
    /// </summary>
    private class VehicleStopRef : ISerialisable
    {
        public int uid;
        public int buildingUId;
        public HashSet<ItemID> bannedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
        public HashSet<ItemID> bannedExceptStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
        /// <summary>
        /// Null unless the source stop had an allowed set; the other four sets start empty.
        /// </summary>
        public HashSet<ItemID> allowedFullItemTypeIds;
        public HashSet<ItemID> allowedOnlyStorageItemTypeIds;
        public HashSet<ItemID> doesntAcceptItemAtAllHash = new HashSet<ItemID>(ItemIDComparer.instance);
        public HashSet<ItemID> isBannedExceptForStorageHash = new HashSet<ItemID>(ItemIDComparer.instance);
        /// <summary>
        /// Returns the offset after the last written field; the allowed sets may be null, so they
        /// go through the nullable encoder.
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
		/// Must read in Serialise's order, or every later field would be decoded from the wrong
		/// bytes.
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

    private int trainUId;

    /// <summary>
    /// The getter returns a fixed id and the setter discards any value assigned to it.
    /// </summary>
    public override byte byteTypeId
    {
        get
        {
            return 128;
        }
        set
        {
        }
    }

    /// <summary>
    /// Leaves trainUId at zero and vehicleStopRefs null until Deserialise runs.
    /// </summary>
    public ConfirmTrainModifiedVehicleStops2UserCommand()
    {
    }

    /// <summary>
    /// Each set is copied with the same comparer, so edits made later to the passed stops do not
    /// reach the command; item.building must not be null.
    /// </summary>
    public ConfirmTrainModifiedVehicleStops2UserCommand(Train train, List<VehicleStop> vehicleStops)
    {
        this.trainUId = train.uid;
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
        // If the train no longer resolves, Process returns false and builds no stops.
        Train entityByUId = Game.instance.GetEntityByUId<Train>(this.trainUId);
        if (entityByUId == null)
        {
            return false;
        }
        List<VehicleStop> list = new List<VehicleStop>();
        foreach (VehicleStopRef vehicleStopRef in this.vehicleStopRefs)
        {
            Building entityByUId2 = Game.instance.GetEntityByUId<Building>(vehicleStopRef.buildingUId);
            // A stop whose building is gone is logged and left out, so the train receives fewer
            // stops than there are records.
            if (entityByUId2 == null)
            {
                Debug.LogErrorFormat("Building is null for Command[{0}]", new object[] { this.uid });
            }
            else
            {
                // Logs the uid of each stop that is rebuilt.
                Debug.LogFormat("--- vehicleStopRef.uid: {0}", new object[] { vehicleStopRef.uid });
                VehicleStop vehicleStop = new VehicleStop();
                // The train goes in the third argument and null in the second, the reverse of the
                // boat command.
                vehicleStop.OnCreation(vehicleStopRef.uid, null, entityByUId, entityByUId2);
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
        // Only the stops whose buildings resolved are passed, in the same order as the records.
        return entityByUId.ConfirmModifyingVehicleStops(list);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Returns null when the train is gone or has no engine; otherwise it returns the main base
        // layer of the track under the engine.
        Train entityByUId = Game.instance.GetEntityByUId<Train>(this.trainUId);
        if (entityByUId == null)
        {
            return null;
        }
        if (entityByUId.engine == null)
        {
            return null;
        }
        return entityByUId.engine.trainLocomotorData.currentTrackSubLoc.track.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int, string>("{0} - trainUId: {1}, vehicleStops: {2}", base.ToString(), this.trainUId, this.vehicleStopRefs.PrintInlineList<VehicleStopRef>());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The train uid comes first, then the records, then the base fields; Deserialise mirrors
        // this order.
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        offset = DataEncoder.EncodeList<VehicleStopRef>(this.vehicleStopRefs, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
        offset = DataEncoder.DecodeList<VehicleStopRef>(out this.vehicleStopRefs, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
