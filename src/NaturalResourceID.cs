/// <summary>
/// Natural resource deposits numbered 0 to 6, plus _HIDDEN (253), _ANY (254) and _NONE (255).
/// </summary>
public enum NaturalResourceID
{
    STONE,
    IRON_ORE,
    COAL,
    QUARTZ,
    GOLD,
    CLAY,
    SALT,
    _HIDDEN = 253,
    _ANY,
    _NONE
}
