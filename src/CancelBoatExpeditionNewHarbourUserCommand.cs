/*
 * Lets a player call CancelNewHarbour on a transport boat by sending only the boat's uid, which
 * Process resolves back to a TransportBoat. The focus layer comes from a Boat lookup of the same
 * uid, giving the layer held in its locomotor data. Serialise writes the uid before the base
 * fields, and Deserialise reads them in the same order. A private nested VehicleStopRef type
 * carries a stop uid, a building uid and six item-type sets through the same DataEncoder pattern,
 * with the two allowed sets encoded as nullable.
 */
using System.Collections.Generic;

///
/// VEHICLES
///
public class CancelBoatExpeditionNewHarbourUserCommand : UserCommand
{
	/// <summary>
	/// Stored as a uid. Process looks it up as a TransportBoat, while GetFocusLayer looks it up as
	/// a Boat.
	/// </summary>
	int boatUId;

	public override byte byteTypeId { get => (byte)UserCommand.Type.Cancel_Boat_Expedition_New_Harbour; set { } }
	

	/// <summary>
	/// For deserialisation and copy in this class we don't want a building in the constructor.
	/// </summary>
	public CancelBoatExpeditionNewHarbourUserCommand() {}

	public CancelBoatExpeditionNewHarbourUserCommand(TransportBoat boat)
	{
		boatUId = boat.uid;
	}

	public override bool Process()
	{
		// A vanished boat makes the command fail; otherwise CancelNewHarbour runs and success is
		// reported.
		TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(boatUId);
		if (boat == null) { return false; }

		boat.CancelNewHarbour();
		return true;
	}

	public override FloorTileLayer GetFocusLayer()
	{
		// The layer held by the boat's locomotor data, or null if the boat is gone.
		return Game.instance.GetEntityByUId<Boat>(boatUId)?.boatLocomotorData.currentLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - boatUId: {1}", base.ToString(), this.boatUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(boatUId, buffer, offset);
	
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out boatUId, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

	/// <summary>
	/// Implements ISerialisable directly, so its Serialise returns the final offset itself instead
	/// of chaining to a base class.
	/// </summary>
	private class VehicleStopRef : ISerialisable
	{
		public int uid;
		public int buildingUId;
		public HashSet<ItemID> allowedFullItemTypeIds;
		public HashSet<ItemID> allowedOnlyStorageItemTypeIds;
		/// <summary>
		/// These four sets start empty with ItemIDComparer.instance, while the two allowed sets
		/// above start null.
		/// </summary>
		public HashSet<ItemID> bannedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
		public HashSet<ItemID> bannedExceptStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
		public HashSet<ItemID> doesntAcceptItemAtAllHash = new HashSet<ItemID>(ItemIDComparer.instance);
		public HashSet<ItemID> isBannedExceptForStorageHash = new HashSet<ItemID>(ItemIDComparer.instance);

		public VehicleStopRef() {}

		public int Serialise(byte[] buffer, int offset)
		{
			offset = DataEncoder.Encode(uid, buffer, offset);
			offset = DataEncoder.Encode(buildingUId, buffer, offset);
			offset = DataEncoder.Encode(bannedFullItemTypeIds, buffer, offset);
			offset = DataEncoder.Encode(bannedExceptStorageItemTypeIds, buffer, offset);
			// The allowed sets use EncodeNullable because they may be null; the other four use
			// plain Encode.
			offset = DataEncoder.EncodeNullable(allowedFullItemTypeIds, buffer, offset);
			offset = DataEncoder.EncodeNullable(allowedOnlyStorageItemTypeIds, buffer, offset);
			offset = DataEncoder.Encode(doesntAcceptItemAtAllHash, buffer, offset);
			offset = DataEncoder.Encode(isBannedExceptForStorageHash, buffer, offset);

			return offset;
		}

		public int Deserialise(byte[] buffer, int offset)
		{
			// The order must stay uid, buildingUId, the two banned sets, the two nullable allowed
			// sets, then the two hash sets, matching Serialise.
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
}
