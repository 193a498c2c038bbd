/// <summary>
/// TunnelSegmentSubAssetRender subtype that adds no members of its own.
/// </summary>
public class BrickTunnelSegmentSubAssetRender : TunnelSegmentSubAssetRender
{
}
