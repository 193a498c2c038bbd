
/*
 * Registers no building, because the load-time hook below has an empty body.
 */
using UnityEngine;

public class UniversityInfo : BuildingInfo
{
	[ RuntimeInitializeOnLoadMethod ]
	static void OnInit ()
	{
	}
}
