/// <summary>
/// Kinds of land an area can be, plus sea.
/// </summary>
public enum AreaType
{
	WILDNERNESS,
	GRASSLAND,
	FARMLAND,
	SEA,
}
