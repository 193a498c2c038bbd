/// <summary>
/// AssetPoolItem subclass with no members; it differs from its base only by type name.
/// </summary>
public class Cliff11Render : AssetPoolItem { }
