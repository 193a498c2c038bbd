/// <summary>
/// BoatRender subtype with no added behaviour.
/// </summary>
public class TankerBoatRender : BoatRender
{
}
