/*
 * Holds a building's construction time, item costs, energy cost and requirements, and encodes them
 * to a byte buffer and back with no version checks. Because of that, the field order in both
 * methods must stay identical.
 */
using System.Collections.Generic;

public class BuildingConstructionDataInfo : EntityDataComponentInfo {
    public float time;
    public List<Cost> costs = new List<Cost>();
    public int energyCost;
    public List<Requirement> requirements = new List<Requirement>();

    public BuildingConstructionDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Construction;
    }
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(time, buffer, offset);
        offset = DataEncoder.EncodeList(costs, buffer, offset);
        offset = DataEncoder.Encode(energyCost, buffer, offset);
        offset = DataEncoder.EncodeList(requirements, buffer, offset);
        // Base-class data is written after these four fields.
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out time, buffer, offset);
        // The out parameter replaces the empty list created by the field initialiser with the list
        // read from the buffer.
        offset = DataEncoder.DecodeList(out costs, buffer, offset);
        offset = DataEncoder.Decode(out energyCost, buffer, offset);
        offset = DataEncoder.DecodeList(out requirements, buffer, offset);
        
        return base.Deserialise(buffer, offset);
    }
}
