/*
 * Tech research component: the miscellaneous category it produces and the item requirements. Both
 * are written before the base data and read in the same order. The static import of Game makes
 * Game's static members and nested types usable without qualifying them.
 */
using System.Collections.Generic;
using static Game;

public class BuildingTechResearchDataInfo : EntityDataComponentInfo
{
    /// <summary>
    /// Stays _NONE unless a decoded value replaces it.
    /// </summary>
    public MiscellaneousCategory miscCatProduced = MiscellaneousCategory._NONE;
    public List<BuildingProductionRequirement> itemRequirements = new List<BuildingProductionRequirement>();

    public BuildingTechResearchDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Tech_Research;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(miscCatProduced, buffer, offset);
        offset = DataEncoder.EncodeList(itemRequirements, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out miscCatProduced, buffer, offset);
        offset = DataEncoder.DecodeList(out itemRequirements, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
