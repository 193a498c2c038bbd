/// <summary>
/// Animal field render using the inherited fence behaviour unchanged.
/// </summary>
public class CowFieldRender : AnimalFieldRender
{
}
