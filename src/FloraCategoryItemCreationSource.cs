/// <summary>
/// Records the flora category an item was created from, not one flora type.
/// </summary>
public class FloraCategoryItemCreationSource : ItemCreationSource
{
  public Flora.Category category;
}
