/*
 * Holds the UI layout settings for a game: build category order, building sort weights, global
 * storage groups and the rail tunnel flag. Each setting has a default, an optional custom value
 * and a merged value hidden from the Inspector, which InitGame builds from the first two. Reset
 * runs on Awake, on OnDestroy and in UnInitGame. It clears the custom values and the merged
 * category and storage specs. So custom values must be assigned after Awake and before InitGame,
 * and merged values read only after InitGame.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class UISettingsManager : ResourceSingleton<UISettingsManager>
{
	[Serializable]
	public class BuildingWeightingsUISpec
	{
		/// <summary>
		/// InitGame sorts the merged list of these by weight, ascending.
		/// </summary>
		public List<ConstructionBuildingGridUI.BuildingWeighting> buildingWeightings = new List< ConstructionBuildingGridUI.BuildingWeighting>();
		public override string ToString()
		{
			return String.Format("BuildingWeightingsUISpec - buildingWeightings: {0}",  buildingWeightings.PrintList());
		}
	}

	/// <summary>
	/// Thirteen categories, which InitGame copies in this order unless a custom spec is set. As a
	/// serialized field, a value saved on the component takes the place of this initializer.
	/// </summary>
	[SerializeField]
	public BuildingCategoryUISpec defaultBuildCategorySpec = new BuildingCategoryUISpec{ buildCategoryIds = new List<ConstructionPanelUI.BuildCategory>{
			ConstructionPanelUI.BuildCategory.Path,
			ConstructionPanelUI.BuildCategory.Residential,
			ConstructionPanelUI.BuildCategory.FoodWater,
			ConstructionPanelUI.BuildCategory.FoodWater2,
			ConstructionPanelUI.BuildCategory.Production,
			ConstructionPanelUI.BuildCategory.Collection,
			ConstructionPanelUI.BuildCategory.Military,
			ConstructionPanelUI.BuildCategory.Transport,
			ConstructionPanelUI.BuildCategory.Tracks,
			ConstructionPanelUI.BuildCategory.RoadBridges,
			ConstructionPanelUI.BuildCategory.Storage,
			ConstructionPanelUI.BuildCategory.Research,
			ConstructionPanelUI.BuildCategory.Misc
		}
	};
	/// <summary>
	/// Merged result built by InitGame. It is null after Reset until InitGame runs.
	/// </summary>
	[HideInInspector]
	public BuildingCategoryUISpec globalBuildCategorySpec;
	/// <summary>
	/// When non-null, InitGame uses this list in place of the defaults, not alongside them.
	/// </summary>
	[HideInInspector]
	public BuildingCategoryUISpec customGlobalBuildCategorySpec;

	[Serializable]
	public class BuildingCategoryUISpec
	{
		public List<ConstructionPanelUI.BuildCategory> buildCategoryIds = new List<ConstructionPanelUI.BuildCategory>();
	}

	/// <summary>
	/// Weights restart at 100 for each run of related buildings, so the runs interleave after the
	/// ascending sort. For example, Residence, Well, Cow_Farm, Sawmill, Lumberjack_Hut, Watchtower,
	/// Road_Layer, Workshop, Storehouse_Small and Monument_Small all weigh 100 and come before
	/// every weight-200 entry.
	/// </summary>
	public BuildingWeightingsUISpec defaultBuildingWeightingsSpec = new BuildingWeightingsUISpec{ buildingWeightings = new List<ConstructionBuildingGridUI.BuildingWeighting>{			
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Residence, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Well, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Fishing_Hut, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Sheep_Farm, weight = 300 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Vegetable_Farm, weight = 400 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Orchard, weight = 500 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Cider_Press, weight = 600 },

			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Cow_Farm, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Wheat_Farm, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Flour_Mill, weight = 300 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Bakery, weight = 400 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Brewery, weight = 500 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Cocoa_Farm, weight = 600 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Chocolate_Factory, weight = 700 },

			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Sawmill, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Charcoal_Burner, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Blast_Furnace, weight = 300 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Blacksmith, weight = 400 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Brickyard, weight = 500 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Tannery, weight = 600 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Paper_Mill, weight = 700 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Printing_Press, weight = 800 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Steel_Mill, weight = 900 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Glassworks, weight = 1000 },

			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Lumberjack_Hut, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Forestry, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Surface_Mine, weight = 300 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Shaft_Mine, weight = 400 },

			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Watchtower, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Fletcher, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Weaponsmith, weight = 300 },

			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Road_Layer, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Boat_Yard, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Harbour, weight = 300 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Harbour_Large, weight = 400 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Small_Train_Station, weight = 500 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Space_Port, weight = 600 },

			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Workshop, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Storehouse_Small, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Storehouse, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Storehouse_Large, weight = 300 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Resource_Exchange, weight = 400 },

			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Monument_Small, weight = 100 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Monument_Medium, weight = 200 },
			new ConstructionBuildingGridUI.BuildingWeighting{ buildingTypeId = BuildingID.Monument_Large, weight = 300 }
		}
	};
	/// <summary>
	/// Defaults plus every custom weighting, sorted. Reset does not clear it, so it keeps the
	/// previous game's list until InitGame runs again.
	/// </summary>
	[HideInInspector]
	public BuildingWeightingsUISpec globalBuildingWeightingsSpec;
	/// <summary>
	/// Custom weightings are added to the defaults rather than replacing them. Reset empties this
	/// list.
	/// </summary>
	[HideInInspector]
	public List<BuildingWeightingsUISpec> customBuildingWeightingsSpecs = new List<BuildingWeightingsUISpec>();

	/// <summary>
	/// Has no initializer here, so its groups come from the serialized value. InitGame reads its
	/// groupSpecs without checking for null.
	/// </summary>
	[SerializeField]
	public GlobalStorageUISpec defaultGlobalStorageUISpec;
	[HideInInspector]
	public GlobalStorageUISpec globalStorageUISpec;
	/// <summary>
	/// When non-null, InitGame uses its groups in place of the defaults.
	/// </summary>
	[HideInInspector]
	public GlobalStorageUISpec customGlobalStorageUISpec;

	[Serializable]
	public class GlobalStorageUISpec
	{
		public List<GlobalStorageUIGroupSpec> groupSpecs = new List<GlobalStorageUIGroupSpec>();
	}

	[Serializable]
	public class GlobalStorageUIGroupSpec
	{
		public GlobalStorageCategoryIconUI.Category category;
		public List<GlobalStorageUIGroupEntry> entries;

		public override string ToString()
		{
			return String.Format("GlobalStorageUIGroupSpec - category: {0}, entries: {1}", category, entries.PrintList());
		}
	}

	[Serializable]
	public class GlobalStorageUIGroupEntry
	{
		public ItemID resourceId = ItemID._NONE;
		public Item.Category resourceCategoryId;

		public override string ToString()
		{
			return String.Format("GlobalStorageUIGroupEntry: {0}, {1}", resourceId, resourceCategoryId);
		}

		/// <summary>
		/// Combines both ids into one int. For example, resourceId 3 with category 2 gives 3*255+2
		/// = 767. Results stay distinct only while category values lie between 0 and 254: a
		/// category of 255 with resourceId 0 collides with resourceId 1 and category 0.
		/// </summary>
		public int GetUId()
		{
			return (int)resourceId * 255 + (int)resourceCategoryId;
		}
	}

	/// <summary>
	/// JsonIgnore keeps these three flags out of Newtonsoft JSON serialization of this object.
	/// </summary>
	[JsonIgnore]
	[SerializeField]
	public bool defaultIsRailTunnelsEnabled;
	[JsonIgnore]
	[HideInInspector]
	public bool isRailTunnelsEnabled;
	/// <summary>
	/// The custom flag can only turn tunnels on. When it is false, InitGame falls back to
	/// defaultIsRailTunnelsEnabled, and Reset leaves the merged flag as it was.
	/// </summary>
	[JsonIgnore]
	[HideInInspector]
	public bool customIsRailTunnelsEnabled;

	void Awake()
	{
		// Discards any custom or merged values serialized with the component before any game uses
		// them.
		Reset();
	}

	protected override void OnDestroy()
	{
		// Clears custom state before the base singleton teardown.
		Reset();
		base.OnDestroy();
	}

	public void Reset()
	{
		globalBuildCategorySpec = null;
		customGlobalBuildCategorySpec = null;
		globalStorageUISpec = null;
		customGlobalStorageUISpec = null;
		customBuildingWeightingsSpecs.Clear();
		customIsRailTunnelsEnabled = false;
	}

	public void InitGame()
	{
		// Populate the Global Storage UI spec. Users have the option to override some or all of the default categories and items.
		globalStorageUISpec = new GlobalStorageUISpec();
		// Default groups are copied first. A non-null custom spec then clears them and adds its
		// own, so an empty custom spec yields no groups at all.
		foreach (var kvp in defaultGlobalStorageUISpec.groupSpecs)
		{
			// Group objects are added by reference, so changing a merged group also changes the
			// default or custom spec it came from.
			globalStorageUISpec.groupSpecs.Add(kvp);
		}
		if (customGlobalStorageUISpec != null)
		{
			globalStorageUISpec.groupSpecs.Clear();
			foreach (var kvp in customGlobalStorageUISpec.groupSpecs)
			{
				globalStorageUISpec.groupSpecs.Add(kvp);
			}
		}

		// Populate the Building Category UI spec.
		globalBuildCategorySpec = new BuildingCategoryUISpec();
		foreach (var id in defaultBuildCategorySpec.buildCategoryIds)
		{
			globalBuildCategorySpec.buildCategoryIds.Add(id);
		}
		// Same rule as storage: a non-null custom category list replaces the defaults wholesale.
		if (customGlobalBuildCategorySpec != null)
		{
			globalBuildCategorySpec.buildCategoryIds.Clear();
			foreach (var id in customGlobalBuildCategorySpec.buildCategoryIds)
			{
				globalBuildCategorySpec.buildCategoryIds.Add(id);
			}
		}

		// Populate the Building Weighting UI spec.
		globalBuildingWeightingsSpec = new BuildingWeightingsUISpec();
		foreach (var weighting in defaultBuildingWeightingsSpec.buildingWeightings)
		{
			globalBuildingWeightingsSpec.buildingWeightings.Add(weighting);
		}
		UnityEngine.Debug.LogFormat("customBuildingWeightingsSpecs: {0}", customBuildingWeightingsSpecs.PrintList());
		// Unlike the two specs above, custom weightings are appended. A building listed in both
		// the defaults and a custom spec appears twice.
		if (customBuildingWeightingsSpecs.Count > 0)
		{
			foreach (var customSpec in customBuildingWeightingsSpecs)
			{
				foreach (var weighting in customSpec.buildingWeightings)
				{
					globalBuildingWeightingsSpec.buildingWeightings.Add(weighting);
				}
			}
		}
		// List.Sort is not stable, so entries with equal weight may not keep their listed order.
		globalBuildingWeightingsSpec.buildingWeightings.Sort((ConstructionBuildingGridUI.BuildingWeighting w1, ConstructionBuildingGridUI.BuildingWeighting w2) => {
			return w1.weight.CompareTo(w2.weight);
		});

		// Populate Train Tunnels setting
		if (customIsRailTunnelsEnabled)
			isRailTunnelsEnabled = true;
		else
			isRailTunnelsEnabled = defaultIsRailTunnelsEnabled;
	}

	public void UnInitGame()
	{
		// Same as Reset. The merged weightings and the tunnel flag keep their last values.
		Reset();
	}
}
