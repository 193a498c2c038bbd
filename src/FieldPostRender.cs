/// <summary>
/// Pooled fence post base type used by animal field renders.
/// </summary>
public class FieldPostRender : AssetPoolItem
{
}
