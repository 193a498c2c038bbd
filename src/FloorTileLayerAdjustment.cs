using System.Collections.Generic;

/// <summary>
/// A planned change to a layer's height, collected while validating a placement and applied
/// once it is accepted (or temporarily, for a preview). cornerIndex -1 means the whole tile:
/// levelled to height when height is 0 or more, else each corner to heightCorners. Pooled
/// through ReusableData.
/// </summary>
public class FloorTileLayerAdjustment : ObjectCacheItem
{
	public Player player;

	public FloorTileLayer layer;

	public List<FloorTileLayer> additionalLayers = new List<FloorTileLayer>();

	public int cornerIndex = -1;

	public int height = -1;

	public int heightOffset;

	public int[] heightCorners = new int[4];

	public bool isDoNeighbours;

	public bool isBypassVerify;

	public bool isEntrance;

	public bool isFlipped;

	public bool shouldVerifySteepness;

	public FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

	public BuildingBaseOffset.AutoAdjustType autoAdjustType;

	public List<FloorIntVector2> inaccessibleDirections = new List<FloorIntVector2>();

	public void ApplyAdjustment(bool isTemp = false)
	{
		ApplyToLayer(layer, isTemp);
		for (int i = 0; i < additionalLayers.Count; i++)
		{
			ApplyToLayer(additionalLayers[i], isTemp);
		}
	}

	private void ApplyToLayer(FloorTileLayer targetLayer, bool isTemp)
	{
		if (targetLayer == null)
		{
			return;
		}
		if (height >= 0 && cornerIndex == -1)
		{
			targetLayer.SetTileHeight(autoAdjustType, height, isTemp, isBypassVerify);
			return;
		}
		// SetCornerHeight moves only the rendered corners; a lasting change is confirmed on the
		// layer and on the neighbours that followed it.
		List<FloorTileLayer> changedLayers = ReusableData.GetLayerList();
		for (int i = 0; i < 4; i++)
		{
			if (cornerIndex == -1 || cornerIndex == i)
			{
				targetLayer.SetCornerHeight(player, i, cornerIndex == -1 ? heightCorners[i] : height, isTemp, isDoNeighbours, isBypassVerify, ref changedLayers);
			}
		}
		if (!isTemp)
		{
			targetLayer.ConfirmUpperHeights();
			foreach (FloorTileLayer changedLayer in changedLayers)
			{
				changedLayer.ConfirmUpperHeights();
			}
		}
		ReusableData.Release(changedLayers);
	}

	public override void Release()
	{
		player = null;
		layer = null;
		additionalLayers.Clear();
		cornerIndex = -1;
		height = -1;
		heightOffset = 0;
		heightCorners[0] = heightCorners[1] = heightCorners[2] = heightCorners[3] = 0;
		isDoNeighbours = false;
		isBypassVerify = false;
		isEntrance = false;
		isFlipped = false;
		shouldVerifySteepness = false;
		rotation = FloorIntVector2.DEFAULT_ROTATION;
		autoAdjustType = default(BuildingBaseOffset.AutoAdjustType);
		inaccessibleDirections.Clear();
		SafeRelease();
	}

	public override string ToString()
	{
		return ReusableData.FormatString("LayerAdjustment[{0}, corner: {1}, height: {2}, offset: {3}]", (layer != null) ? layer.coord.ToString() : "null", cornerIndex, height, heightOffset);
	}
}
