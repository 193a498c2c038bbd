/// <summary>
/// Flag kinds, with STANDARD (value zero) as the only member.
/// </summary>
public enum FlagID
{
    STANDARD
}
