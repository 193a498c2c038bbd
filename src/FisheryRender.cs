/// <summary>
/// N/A right now - extends from normal production building
/// </summary>
public class FisheryRender : BuildingRender
{
    
}
