/*
 * Describes a boatyard's docks and the boat types it accepts. It writes both into a byte buffer
 * and reads them back in the same order, and each call returns the offset just past its own data.
 */
using System.Collections.Generic;

public class BuildingBoatyardDocksDataInfo : EntityDataComponentInfo {
    public List<BoatYardDockDataInfo> dockInfos;
    public List<BoatID> supportedBoatTypes;

    public BuildingBoatyardDocksDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Boatyard_Docks;
    }
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList(dockInfos, buffer, offset);
        offset = DataEncoder.Encode(supportedBoatTypes, buffer, offset);
        // The base class's fields come after this class's two fields in the buffer.
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeList(out dockInfos, buffer, offset);
        offset = DataEncoder.Decode(out supportedBoatTypes, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
