/*
 * Keeps a building's list of fuel requirements and moves it into and out of a byte buffer ahead of
 * the base class's data. Each call returns the offset where the next reader or writer continues.
 */
using System.Collections.Generic;

public class BuildingFuelConsumptionDataInfo : EntityDataComponentInfo {

    public List<BuildingFuelConsumptionRequirement> fuelRequirements = new List<BuildingFuelConsumptionRequirement>();

    public BuildingFuelConsumptionDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Fuel_Consumption;
    }

    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList(fuelRequirements, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeList(out fuelRequirements, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
