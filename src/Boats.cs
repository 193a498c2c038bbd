/*
 * Static list of boat definitions filled by the boat classes' OnInit methods; Get returns the
 * shared list itself.
 */
using System.Collections.Generic;

public class Boats
{
	public static List<BoatInfo> boats = new List<BoatInfo>();

	public static List<BoatInfo> Get()
	{
		return boats;
	}
}
