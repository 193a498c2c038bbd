/// <summary>
/// Building render with no behaviour beyond BuildingRender's own.
/// </summary>
public class BarracksRender : BuildingRender
{
}
