using System.Collections.Generic;

/// <summary>
/// A mod's render.json: extra render specs handed to GlobalAssetManager. Colours are written as
/// text (for example "#3A7BD5") and converted when applied; fields left null keep the game's own
/// values, and a detailDarkness below 0 keeps the default darkness.
/// </summary>
public class RenderOverrideInfo
{
	public List<GlobalAssetManager.StructureDynamicSpec> structureDynamicFloorSpecs;

	/// <summary>
	/// Keyed by structure type id.
	/// </summary>
	public Dictionary<int, TreeFieldTreeRenderPositionSpec> treeFieldRenderSpecDict;

	public Dictionary<int, PlantableFieldPlantableRenderPositionSpec> plantableFieldRenderSpecDict;

	public List<TerrainTypeColorSpec> terrainTypeColorsSpecs;

	public List<GlobalAssetManager.TerrainTypeDetailSpec> terrainTypeDetailSpecs;

	public List<GlobalAssetManager.UnitIdFloorColliderSpec> floorColliderUnitIdSpecs;

	public List<GlobalAssetManager.BuildingIdUtilityUnitFloorColliderSpec> floorColliderUtilityUnitSpecificBuildingIdSpecs;

	public float detailDarkness = -1f;

	public string waterFoamColor;

	/// <summary>
	/// The colour of one terrain type, as text.
	/// </summary>
	public class TerrainTypeColorSpec
	{
		public TerrainId terrainId;

		public string color;
	}
}
