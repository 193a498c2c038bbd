using System.Collections.Generic;

/// <summary>
/// A layer with a set of directions, for example the sides a track must connect on.
/// </summary>
public class FloorTileLayerDirections
{
	public FloorTileLayer layer;

	public HashSet<FloorIntVector2> dirHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
}
