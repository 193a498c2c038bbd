/// <summary>
/// Marks an item as created from water; it carries no extra data.
/// </summary>
public class WaterItemCreationSource : ItemCreationSource
{
}
