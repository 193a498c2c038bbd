/// <summary>
/// This is a post type for sheep fields.
/// </summary>
public class SheepFieldPostRender : FieldPostRender
{
}
