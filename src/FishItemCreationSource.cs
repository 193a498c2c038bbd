/// <summary>
/// Marks an item as created from fish; it carries no extra data.
/// </summary>
public class FishItemCreationSource : ItemCreationSource
{
}
