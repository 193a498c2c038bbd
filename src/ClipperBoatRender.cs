/// <summary>
/// BoatRender subtype that adds nothing of its own.
/// </summary>
public class ClipperBoatRender : BoatRender
{
}
