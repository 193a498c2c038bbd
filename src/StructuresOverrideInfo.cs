/*
 * Holds structure definitions alongside ids of disabled structures; both lists start empty.
 */
using System.Collections.Generic;

public class StructuresOverrideInfo
{
    public List<StructureInfo> structures = new();
    public List<int> disabledStructureIds = new();
}
