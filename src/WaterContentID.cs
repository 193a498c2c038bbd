/// <summary>
/// Deep-sea variants start at 10, apart from 0 and 1; _HIDDEN and _NONE take 254 and 255.
/// </summary>
public enum WaterContentID
{
	ROCK_FISH,
	LOBSTER,
	DEEP_SEA_ROCK_FISH = 10,
	DEEP_SEA_LOBSTER,
	_HIDDEN = 254,
	_NONE = 255
}
