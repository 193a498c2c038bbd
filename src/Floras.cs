/*
 * Holds the static list that every OnInit registration appends to; Get returns that same list.
 */
using System.Collections.Generic;

public class Floras
{
	public static List<FloraInfo> floras = new List<FloraInfo>();

	public static List<FloraInfo> Get()
	{
		return floras;
	}
}
