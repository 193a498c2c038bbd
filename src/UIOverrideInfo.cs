using System.Collections.Generic;

/// <summary>
/// A mod's ui.json: each field left null (or false) keeps the game's own setting.
/// </summary>
public class UIOverrideInfo
{
	/// <summary>
	/// Buildings shown in the construction grid, in order.
	/// </summary>
	public List<BuildingID> constructionGridBuildingIds;

	public UISettingsManager.BuildingCategoryUISpec buildCategorySpec;

	public UISettingsManager.GlobalStorageUISpec globalStorageUISpec;

	public UISettingsManager.BuildingWeightingsUISpec buildingWeightingsSpec;

	public bool isRailTunnelsEnabled;

	/// <summary>
	/// Order of the tech categories in the research overview.
	/// </summary>
	public List<TechCategory> techCategoryOrderIds;
}
