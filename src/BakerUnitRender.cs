/// <summary>
/// UnitRender subtype that adds no behaviour of its own.
/// </summary>
public class BakerUnitRender : UnitRender
{
}
