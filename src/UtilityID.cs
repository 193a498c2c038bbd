/// <summary>
/// Identifies utility objects; its only member, value 0, is a scenario player start marker.
/// </summary>
public enum UtilityID
{
	Scenario_Player_Start_Marker
}
