/// <summary>
/// Four port expedition kinds, numbered 0 to 3 in declaration order.
/// </summary>
public enum PortExpeditionId
{
	ColonyShipHarbour,
	ColonyShipLargeHarbour,
	FloatingWatchtower,
	BeachLanding
}
