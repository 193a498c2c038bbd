/// <summary>
/// Uses the base production behaviour unchanged.
/// </summary>
public class FishingHutRender : BuildingRender
{
    //N/A right now - extends from normal production building
}
