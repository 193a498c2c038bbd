/*
 * Holds a list of bridge definitions that starts empty rather than null.
 */
using System.Collections.Generic;

public class BridgesOverrideInfo {
    public List<BridgeInfo> bridges = new List<BridgeInfo>();
}
