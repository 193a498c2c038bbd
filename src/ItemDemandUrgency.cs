/// <summary>
/// Four demand urgency levels, numbered from MEGA_SOFT (0) to URGENT (3).
/// </summary>
public enum ItemDemandUrgency
{
    MEGA_SOFT,
    SOFT,
    DEFAULT,
    URGENT
}
