/*
 * Declares an engine yard subtype; its load hook is empty and registers nothing.
 */
using UnityEngine;

public class SmallEngineYardInfo : BaseEngineYardInfo
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
	}
}
