/// <summary>
/// Tech categories numbered 0 to 11 in declaration order, with _NONE pinned at 255.
/// </summary>
public enum TechCategory
{
    CONSTRUCTION,
    MILITARY,
    zzz_MILITARY_DEFENCE,
    TRANSPORTATION,
    AGRICULTURE,
    FORESTRY,
    MINING,
    RESIDENTIAL,
    SCIENTIFIC,
    LAND_ROUTES,
	TRADE,
	INDUSTRY,
    _NONE = 255
}
