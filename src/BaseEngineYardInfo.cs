/*
 * Extends BuildingInfo with engine-yard siding definitions and the list of train types the yard
 * supports, both carried through the same byte serialisation as the base.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseEngineYardInfo : BuildingInfo {

    public List<EngineYardSidingDataInfo> sidingInfos;
    public List<TrainID> supportedTrainTypes;

    /// <summary>
    /// Writes the sidings first, then the train types, then the base data. Deserialise reads in
    /// that same order, so a reorder must change both methods.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList(sidingInfos, buffer, offset);
        offset = DataEncoder.Encode(supportedTrainTypes, buffer, offset);
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeList(out sidingInfos, buffer, offset);
        offset = DataEncoder.Decode(out supportedTrainTypes, buffer, offset);
        offset = base.Deserialise(buffer, offset);
        return offset;
    }
}
