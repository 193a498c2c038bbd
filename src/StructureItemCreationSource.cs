/// <summary>
/// Records the structure type an item was created from, by its identifier.
/// </summary>
public class StructureItemCreationSource : ItemCreationSource
{
  public StructureID structureId;
}
