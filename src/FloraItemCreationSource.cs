/// <summary>
/// Records the single flora type an item was created from, by its identifier.
/// </summary>
public class FloraItemCreationSource : ItemCreationSource
{
  public FloraID floraId;
}
