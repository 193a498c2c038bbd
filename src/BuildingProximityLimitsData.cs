using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// Epoch1: Deprecated (it clashes with the new per-player proximity mechanism, and it isn't worth changing it to the new system)
/// </summary>
public class BuildingProximityLimitsData : EntityDataComponent
{
    public BuildingProximityLimitsData()
    {
        typeId = TypeID.Building_Proximity_Limits;
    }
    
    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
