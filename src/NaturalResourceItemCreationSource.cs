/// <summary>
/// Records the natural resource type an item was created from, by its identifier.
/// </summary>
public class NaturalResourceItemCreationSource : ItemCreationSource
{
  public NaturalResourceID naturalResourceId;
}
