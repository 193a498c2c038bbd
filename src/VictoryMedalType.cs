/// <summary>
/// GOLD, SILVER and BRONZE take values 0 to 2, and _NONE is 255.
/// </summary>
public enum VictoryMedalType
{
	GOLD,
	SILVER,
	BRONZE,
	_NONE = 255
}
