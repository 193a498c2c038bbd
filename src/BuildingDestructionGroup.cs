using System.Collections.Generic;

/// <summary>
/// The burning meshes of one building age.
/// </summary>
public class BuildingDestructionGroup
{
    public List<BuildingDestructionEntry> entries = new List<BuildingDestructionEntry>();
}
