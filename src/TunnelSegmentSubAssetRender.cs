/// <summary>
/// AssetPoolItem subtype with no members, base of BrickTunnelSegmentSubAssetRender.
/// </summary>
public class TunnelSegmentSubAssetRender : AssetPoolItem
{
}
