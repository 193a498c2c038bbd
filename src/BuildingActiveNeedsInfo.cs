/*
 * Holds a building's list of active needs as a storage data component, sums their energy
 * potential, and writes or reads the list ahead of the base storage data.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingActiveNeedsInfo : EntityStorageDataInfo
{
    public List<BuildingActiveNeedInfo> needs = new List<BuildingActiveNeedInfo>();

    public BuildingActiveNeedsInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Active_Needs;
    }

    public float GetTotalEnergyPotential()
    {
        float totalPotential = 0;
        int count = needs.Count;

        // The loop counts down from the last index and adds each need's energyPotential. An empty
        // list returns 0, and needs of 1.5 and 2 give 3.5.
        while (count-- > 0)
            totalPotential += needs[count].energyPotential;

        return totalPotential;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList<BuildingActiveNeedInfo>(needs, buffer, offset);

        offset = base.Serialise(buffer, offset);

        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // The list is decoded before the base data, which mirrors Serialise.
        offset = DataEncoder.DecodeList<BuildingActiveNeedInfo>(out needs, buffer, offset);

        offset = base.Deserialise(buffer, offset);

        return offset;
    }
}
