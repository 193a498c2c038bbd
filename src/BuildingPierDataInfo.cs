/*
 * Describes a pier's docking layout and serialises it. BuildingPierDataInfo writes its own fields
 * and then the base class's, and its dockingLocations list holds
 * BuildingPierDataInfoDockingLocation entries, each writing a coordinate, a direction and a
 * length. Deserialise steps through the same order but reads later groups only from the bundle
 * versions that contain them, so older bundles leave those fields at their defaults.
 */
using System.Collections.Generic;

public class BuildingPierDataInfo : EntityDataComponentInfo {
    public bool isCustomisable;
    public int allowedAmount;
    /// <summary>
    /// The zzz docking pair is still written, and it is read from version 267 on.
    /// </summary>
    public FloorIntVector2 zzz_mainDockingOffset;
    public FloorIntVector2 zzz_mainDockingRotation;
    public List<FloorIntVector2> dockingOffsets = new List<FloorIntVector2>();
    public List<FloorIntVector2> dockingRotations = new List<FloorIntVector2>();
    public FloorIntVector2 visualDockingOffset;
    public FloorIntVector2 visualPierLoadingOffset;
    public List<BuildingPierDataInfoDockingLocation> dockingLocations = new List<BuildingPierDataInfoDockingLocation>();

    public BuildingPierDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Pier;
    }
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(isCustomisable, buffer, offset);
        offset = DataEncoder.Encode(allowedAmount, buffer, offset);
        offset = DataEncoder.Encode(zzz_mainDockingOffset, buffer, offset);
        offset = DataEncoder.Encode(zzz_mainDockingRotation, buffer, offset);
        offset = DataEncoder.EncodeList(dockingOffsets, buffer, offset);
        offset = DataEncoder.EncodeList(dockingRotations, buffer, offset);
        offset = DataEncoder.Encode(visualDockingOffset, buffer, offset);
        offset = DataEncoder.Encode(visualPierLoadingOffset, buffer, offset);
        offset = DataEncoder.EncodeList(dockingLocations, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out isCustomisable, buffer, offset);
        offset = DataEncoder.Decode(out allowedAmount, buffer, offset);
        if( Game.instance.currentBundleVersion >= 267 ) {
            offset = DataEncoder.Decode(out zzz_mainDockingOffset, buffer, offset);
            offset = DataEncoder.Decode(out zzz_mainDockingRotation, buffer, offset);
        }
        // Docking offsets, rotations and the visual offset form one group gated at 538. At 537 all
        // three keep their defaults, with the two lists staying empty.
        if( Game.instance.currentBundleVersion >= 538 ) {
            offset = DataEncoder.DecodeList(out dockingOffsets, buffer, offset);
            offset = DataEncoder.DecodeList(out dockingRotations, buffer, offset);
            offset = DataEncoder.Decode(out visualDockingOffset, buffer, offset);
        }
        // visualPierLoadingOffset needs version 631, a later gate than the docking group.
        if( Game.instance.currentBundleVersion >= 631 ) {
            offset = DataEncoder.Decode(out visualPierLoadingOffset, buffer, offset);
        }
        if( Game.instance.currentBundleVersion >= 1030 ) {
            // Below 1030, dockingLocations remains the empty list made by its initialiser.
            offset = DataEncoder.DecodeList(out dockingLocations, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}

/// <summary>
/// Represents one docking spot with a coordinate, a direction and a length, encoded with no version
/// checks. Its three fields must stay in this order in both methods.
/// </summary>
public class BuildingPierDataInfoDockingLocation : ISerialisable {
    public FloorIntVector2 coord;
    public FloorIntVector2 direction;
    public int length;

    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(coord, buffer, offset);
        offset = DataEncoder.Encode(direction, buffer, offset);
        offset = DataEncoder.Encode(length, buffer, offset);
        return offset;
    }
    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out coord, buffer, offset);
        offset = DataEncoder.Decode(out direction, buffer, offset);
        offset = DataEncoder.Decode(out length, buffer, offset);
        return offset;
    }
}
