/// <summary>
/// Post variant returned by the pool for cow-style fences.
/// </summary>
public class CowFieldPostRender : FieldPostRender
{
}
