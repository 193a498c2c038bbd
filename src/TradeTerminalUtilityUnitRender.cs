/*
 * Adds no behaviour beyond UtilityUnitRender.
 */
using UnityEngine;

public class TradeTerminalUtilityUnitRender : UtilityUnitRender {
    
}
