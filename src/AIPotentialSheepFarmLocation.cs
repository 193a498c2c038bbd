using System.Collections.Generic;

/// <summary>
/// The first AI's candidate place for a sheep farm. The search over the building site and its
/// fields is the AI2 sheep farm spec's; this adds the flag spec the first AI builds at and the
/// coords it keeps clear of its other buildings.
/// </summary>
public class AIPotentialSheepFarmLocation : AI2SheepFarmPlacementSpec
{
	public new enum LimitedReason
	{
		Border = 0,
		Tree = 1,
		NaturalResource = 2
	}

	public BuildingPlacementSpec buildingPlacementSpec
	{
		get { return new BuildingPlacementSpec { mainCoord = entranceCoord, rotation = rotation, isFlipped = isFlipped }; }
	}

	public HashSet<FloorTileLayer> fieldLayerHash
	{
		get { return new HashSet<FloorTileLayer>(fieldLayers); }
	}

	/// <summary>
	/// The building's tiles, its path tiles and its field tiles.
	/// </summary>
	public HashSet<FloorIntVector2> allReservedCoordsHash
	{
		get
		{
			var coords = new HashSet<FloorIntVector2>(buildingCoordHash, FloorIntVector2IDComparer.instance);
			coords.UnionWith(pathCoordHash);
			foreach (FloorTileLayer layer in fieldLayers)
			{
				coords.Add(layer.coord);
			}
			return coords;
		}
	}

	public void OnPostDeserialise(Player player)
	{
		AI2LogicData logicData = new AI2LogicData();
		logicData.OnCreation(player);
		OnPostDeserialise(logicData);
	}
}
