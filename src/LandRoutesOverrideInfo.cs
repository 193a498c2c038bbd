/*
 * Holds a list of land route entries, starting empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

public class LandRoutesOverrideInfo
{
	public List<LandRouteInfo> landRoutes = new List<LandRouteInfo>();
}
