/*
 * Holds a building's list of structure allowances. The list is encoded before the base component
 * data and decoded in the same place, and each entry handles its own fields.
 */
using System.Collections.Generic;

public class BuildingStructuresDataInfo : EntityDataComponentInfo
{
    /// <summary>
    /// Begins empty; DecodeList replaces it when the component is decoded.
    /// </summary>
    public List<BuildingStructureAllowanceDataInfo> structureAllowances = new List<BuildingStructureAllowanceDataInfo>();

    public BuildingStructuresDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Structures;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList(structureAllowances, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out structureAllowances, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
