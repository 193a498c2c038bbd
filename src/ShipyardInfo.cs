/*
 * Declares the shipyard type; its load hook is empty and registers nothing.
 */
using UnityEngine;

public class ShipyardInfo : BuildingInfo
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
	}
}
