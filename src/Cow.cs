/// <summary>
/// Animal subtype with no members of its own; it uses Animal's behaviour unchanged.
/// </summary>
public class Cow : Animal {
}
