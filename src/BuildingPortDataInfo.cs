/*
 * Holds a port's ship provisioning lists, queue buoy offsets, supported boat types and boat limit.
 * It writes them to a byte buffer in a fixed order followed by the base class. Deserialise mirrors
 * that order but reads the beach-landing list only from bundles that carry it.
 */
using System.Collections.Generic;

public class BuildingPortDataInfo : EntityDataComponentInfo {
    public FloorIntVector2 queueBuoyStartOffset;
    public FloorIntVector2 queueBuoyCustomSearchOffset;
    public int maxSupportedBoats;

    public List<ItemStack> colonyShipProvisionItems = new List<ItemStack>();
    public List<ItemStack> beachLandingShipProvisionItems = new List<ItemStack>();
    /// <summary>
    /// Because this is a set, a boat type listed twice is kept once.
    /// </summary>
    public HashSet<BoatID> supportedBoatTypeHash = new HashSet<BoatID>();

    public BuildingPortDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Port;
    }
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList(colonyShipProvisionItems, buffer, offset);
        offset = DataEncoder.EncodeList(beachLandingShipProvisionItems, buffer, offset);
        offset = DataEncoder.Encode(queueBuoyStartOffset, buffer, offset);
        offset = DataEncoder.Encode(queueBuoyCustomSearchOffset, buffer, offset);
        offset = DataEncoder.Encode(supportedBoatTypeHash, buffer, offset);
        offset = DataEncoder.Encode(maxSupportedBoats, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeList(out colonyShipProvisionItems, buffer, offset);
        // Bundles below 1147 have no beach-landing list, so it stays the empty list created by its
        // initialiser while the other fields are read as normal.
        if (Game.instance.currentBundleVersion >= 1147) {
            offset = DataEncoder.DecodeList(out beachLandingShipProvisionItems, buffer, offset);
        }
        offset = DataEncoder.Decode(out queueBuoyStartOffset, buffer, offset);
        offset = DataEncoder.Decode(out queueBuoyCustomSearchOffset, buffer, offset);
        offset = DataEncoder.Decode(out supportedBoatTypeHash, buffer, offset);
        offset = DataEncoder.Decode(out maxSupportedBoats, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
