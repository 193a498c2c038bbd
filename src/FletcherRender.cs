/// <summary>
/// Uses the base production behaviour unchanged.
/// </summary>
public class FletcherRender : BuildingRender
{
    //N/A right now - extends from normal production building
}
