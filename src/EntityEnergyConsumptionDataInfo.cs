/// <summary>
/// Component data for Energy_Consumption, holding energyDemand and maxEnergyDemand (-1 by default).
/// ChangeEnergy keeps the old demand in prevEnergyDemand before setting the new one. Only
/// energyDemand and maxEnergyDemand are serialised, followed by the base type id. prevEnergyDemand
/// is never written, so a freshly deserialised instance keeps its initial -1.
/// </summary>
public class EntityEnergyConsumptionDataInfo : EntityDataComponentInfo {

    public float energyDemand;
    float prevEnergyDemand = -1;
    public float maxEnergyDemand = -1;

    public EntityEnergyConsumptionDataInfo() : base() {
        typeId = EntityDataComponent.TypeID.Energy_Consumption;
    }

    public void ChangeEnergy(float newEnergyDemand) {
        prevEnergyDemand = this.energyDemand;
        this.energyDemand = newEnergyDemand;
    }

    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(energyDemand, buffer, offset);
        offset = DataEncoder.Encode(maxEnergyDemand, buffer, offset);

        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out energyDemand, buffer, offset);
        offset = DataEncoder.Decode(out maxEnergyDemand, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
