/*
 * Wraps a list of per-building overrides. The list is serialised as one encoded list and printed
 * through PrintList in ToString.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BuildingOverrideInfo : ISerialisable {
    public List<BuildingOverrideBuildingInfo> overrideBuildings = new List<BuildingOverrideBuildingInfo>();

    public override string ToString() {
        return ReusableData.FormatString("BuildingOverrideInfo - overrideBuildings: {0}", overrideBuildings.PrintList());
    }

    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList(overrideBuildings, buffer, offset);
        return offset;
    }

    /// <summary>
    /// The out parameter assigns the field, so the initial empty list is replaced by whatever
    /// DecodeList produces.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeList(out overrideBuildings, buffer, offset);
        return offset;
    }
}
