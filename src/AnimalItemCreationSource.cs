/// <summary>
/// Records the animal type an item was created from, by its identifier.
/// </summary>
public class AnimalItemCreationSource : ItemCreationSource
{
  public AnimalID animalId;
}
