/// <summary>
/// BoatRender subtype with no members of its own.
/// </summary>
public class LuggerBoatRender : BoatRender
{
}
