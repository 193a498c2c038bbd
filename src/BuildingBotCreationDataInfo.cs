/*
 * Holds bot-creation settings for a building and converts them to and from a byte buffer.
 * Deserialise picks which fields to read from the bundle version reported by Game.instance.
 */
using System.Collections.Generic;

public class BuildingBotCreationDataInfo : EntityDataComponentInfo {
    public float creationDuration;
    public FloorIntVector2 floorCoord;
    [Newtonsoft.Json.JsonIgnore]
    public HashSet<UnitID> zzz_bannedUnitTypeHash = new HashSet<UnitID>();

    public FloorIntVector2 floorRotation;
    public FloorVector2 floorCoordOffset;

    public float heightOffset;

    public BuildingBotCreationDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Bot_Creation;
    }
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(creationDuration, buffer, offset);
        offset = DataEncoder.Encode(floorCoord, buffer, offset);
        offset = DataEncoder.Encode(floorRotation, buffer, offset);
        offset = DataEncoder.Encode(floorCoordOffset, buffer, offset);
        offset = DataEncoder.Encode(heightOffset, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out creationDuration, buffer, offset);
        offset = DataEncoder.Decode(out floorCoord, buffer, offset);
        // Versions 1051 and 1052 pass both this check and the next one, so for them both the
        // banned set and the rotation pair are read.
        if (Game.instance.currentBundleVersion <= 1052 ) {
            offset = DataEncoder.Decode(out zzz_bannedUnitTypeHash, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1051) {
            offset = DataEncoder.Decode(out floorRotation, buffer, offset);
            offset = DataEncoder.Decode(out floorCoordOffset, buffer, offset);
        }
        // Below 1456 heightOffset keeps its default of zero.
        if (Game.instance.currentBundleVersion >= 1456) {
            offset = DataEncoder.Decode(out heightOffset, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
