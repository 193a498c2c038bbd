using System.Collections.Generic;

/// <summary>
/// A mod's players.json: one override per player slot, in player order.
/// </summary>
public class PlayerOverridesInfo
{
	public List<PlayerOverrideInfo> playerOverrides = new List<PlayerOverrideInfo>();
}
