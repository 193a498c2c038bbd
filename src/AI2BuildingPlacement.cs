/// <summary>
/// An open-ended search for a site for one building type, advanced one ring around the
/// headquarters per Process call so that a long search is spread over many AI runs. The ring
/// starts again from the headquarters after maxRadius, and after a building is placed.
/// </summary>
public class AI2BuildingPlacement : ISerialisable
{
	public const int maxRadius = 30;

	public BuildingID buildingTypeId;

	public int radius;

	public void OnCreation(BuildingID buildingTypeId)
	{
		this.buildingTypeId = buildingTypeId;
		this.radius = 0;
	}

	/// <summary>
	/// Tries every tile the player owns on the current ring; true when a building was placed.
	/// </summary>
	public bool Process(AI2LogicData logicData)
	{
		Player player = logicData.player;
		if (player.headquarters == null)
		{
			return false;
		}

		FloorIntVector2 centre = player.headquarters.occupierData.mainBaseLayer.coord;
		int r = radius;
		radius = radius >= maxRadius ? 0 : radius + 1;

		for (int x = -r; x <= r; x++)
		{
			for (int y = -r; y <= r; y++)
			{
				if (x != -r && x != r && y != -r && y != r)
				{
					continue;
				}

				FloorTile tile = Game.instance.floorData.GetFloorTile(centre + new FloorIntVector2(x, y));
				if (tile == null || tile.owner != player)
				{
					continue;
				}

				if (logicData.TryBuildBuildingClosestToLayer(buildingTypeId, tile.coord, 1))
				{
					radius = 0;
					return true;
				}
			}
		}

		return false;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingTypeId, buffer, offset);
		offset = DataEncoder.Encode(radius, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingTypeId, buffer, offset);
		offset = DataEncoder.Decode(out radius, buffer, offset);
		return offset;
	}
}
