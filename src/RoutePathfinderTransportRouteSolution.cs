/*
 * Pairs one transport connection with the cost accumulated to reach it and the came-from map used
 * to walk the route back.
 */
using System.Collections.Generic;


public class RoutePathfinderTransportRouteSolution : ObjectCacheItem
{
	public TransportConnection transportConnection;
	public int cost;
	
	public Dictionary<TransportConnection, TransportConnection> cameFromDict;
	
	public override string ToString()
	{
		return ReusableData.FormatString($"RoutePathfinderTransportRouteSolution[cost:{{0}}] {{1}}", this.cost, this.transportConnection);
	}
}
