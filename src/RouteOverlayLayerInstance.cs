using UnityEngine;

/// <summary>
/// Holds the data needed to draw one route overlay on one tile.
/// </summary>
public struct RouteOverlayLayerInstance
{
    /// <summary>
    /// Coord that this overlay is rendered over.
    /// </summary>
	public FloorIntVector2 coord;

    /// <summary>
    /// Offsets the overlay along the Y axis by this amount, so it hopefully appears over the tile rather than being buried underneath it. Sometimes the tile's floor height varies even when the tile is physically flat and this makes us appear to be buried/not buried at random, hence this is not the true tile render height, but does typically match it give or take a bit.
    /// </summary>
    public float yOffset;

    /// <summary>
    /// Height data for the tile's upper render surface.
    /// </summary>
    public int[] renderUpperHeightData;

	public FloorTileLayer.NeighbourStatus neighbourStatus;

	/// <summary>
	/// The direction used to rotate the overlay to match its neighbours.
	/// </summary>
	public FloorDirection neighbourRotation;
}
