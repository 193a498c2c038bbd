/*
 * Adds no data of its own. Serialise and Deserialise pass straight through to BuildingInfo, so the
 * byte layout is exactly the base layout.
 */
using UnityEngine;

public class BarracksInfo : BuildingInfo {

    public override int Serialise(byte[] buffer, int offset) {
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
    }
}
