/// <summary>
/// Subclass of BuildingInfo that adds no fields or behaviour of its own.
/// </summary>
public class BasePortInfo : BuildingInfo {
}
