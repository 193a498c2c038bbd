/*
 * The load hook OnInit has an empty body, so it registers nothing.
 */
using UnityEngine;

public class ScoutHutInfo : BuildingInfo
{
	[RuntimeInitializeOnLoadMethodAttribute]
	private static void OnInit()
	{
	}
}
