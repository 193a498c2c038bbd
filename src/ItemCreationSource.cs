/// <summary>
/// Empty base type for the records of what an item was created from.
/// </summary>
public class ItemCreationSource
{
}
