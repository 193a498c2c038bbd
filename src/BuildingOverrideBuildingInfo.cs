/*
 * Pairs a building type with a preset state, Default or Disabled. Both values are written to a
 * byte buffer in that order, and each method returns the advanced offset.
 */
using System;

[Serializable]
public class BuildingOverrideBuildingInfo : ISerialisable {

    public enum BuildingPresetState {
        Default,
        Disabled
    }

    public BuildingID buildingTypeId;
    public BuildingPresetState presetState;

    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(buildingTypeId, buffer, offset);
        offset = DataEncoder.Encode(presetState, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Reads the values back in the same order that Serialise writes them.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out buildingTypeId, buffer, offset);
        offset = DataEncoder.Decode(out presetState, buffer, offset);
        return offset;
    }
    
}
