/*
 * Builds and holds the shared rendering lookups for the game floor and hands them to materials.
 * InitGame merges each serialized default list with an optional custom list keyed by id, with
 * custom entries winning. It paints a colour atlas of 64-pixel cells and packs decal textures into
 * one atlas with PackTextures. It then fills the public dictionaries of cells and atlas rects that
 * other code reads. Custom lists and textures must be assigned before InitGame runs. Reset and
 * UnInitGame drop them again and destroy the textures InitGame created, and SetCustomTerrainColour
 * needs the colour atlas that InitGame builds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using System;



/// <summary>
/// Scene-wide asset registry reached through ResourceSingleton; it holds serialized materials,
/// shaders, curves, fonts, thumbnails and sub-asset prefab lists next to the runtime lookups that
/// InitGame builds.
/// </summary>
public class GlobalAssetManager : ResourceSingleton<GlobalAssetManager>
{
	/// <summary>
	/// Cached shader property id, so ChangeContourMode and UnInitGame set the contour value without
	/// a string lookup.
	/// </summary>
	private static readonly int ContourFactor = Shader.PropertyToID("_ContourFactor");

	/// <summary>
	/// One texture waiting to be packed into the decal atlas, with the id it belongs to. Each
	/// instance sets only one of the id fields away from its None value, and that field picks the
	/// dictionary its rect goes into. buildingAge has no None value, so an entry with no other id
	/// set is treated as a building.
	/// </summary>
	private class TexturePackingRef
	{

		public Texture2D texture;

		/// <summary>
		/// Shift in grid tiles from the texture's packed corner to its anchor tile; it is scaled to
		/// UV units when the rect is stored.
		/// </summary>
		public FloorIntVector2 offset;

		public DynamicFloorId dynamicFloorId = DynamicFloorId._None;

		public TerrainDetailId detailId = TerrainDetailId._None;

		public BuildingAge buildingAge;

		public LandRouteID pathLandRouteId = LandRouteID._None;

		public LandRouteID roadLandRouteId = LandRouteID._None;

		public StructureID structureId = StructureID.None;

		public TrackID trackId = TrackID._NONE;

		public TerrainOverlayId overlayId;

		/// <summary>
		/// Copied through to TerrainOverlayCoord.isPadded for overlay entries.
		/// </summary>
		public bool isPadded;
    }




	#region Floor info

	#region General
	[FormerlySerializedAs("floorBuildingsMat")]
	[Header("Floor")]
	public Material mainFloorMat;

	public Material mainFloorWoodenRoadBridgeMat;

	public Material mainFloorIronRoadBridgeMat;

	public Material mainFloorSteelRoadBridgeMat;

	public Material waterSeaMat;

	public Material waterSeaMapEditorMat;

	public Material waterMarshMat;

	public Material topFringeMat;

	public Material overlayMat;

	public Material botMainMat;


	//Texture Refs for the floor
	public Texture2D baseColourTxr;

    Texture2D debugCustomTxr1;
    Texture2D debugCustomTxr2;
    Texture2D debugCustomTxr3;
    public Texture2D debugTxr1;
	public Texture2D debugTxr2;
	public Texture2D debugTxr3;

	/// <summary>
	/// Ramp assigned to the sea material when customWaterRamp is null.
	/// </summary>
	public Texture2D defaultWaterRamp;
	[HideInInspector]
	public Texture2D customWaterRamp;

	/// <summary>
	/// Used when customWaterFoamColor is fully transparent black, the value Reset gives it.
	/// </summary>
	public Color defaultWaterFoamColor;
	[HideInInspector]
	public Color customWaterFoamColor;

	/// <summary>
	/// Used when customTerrainDetailDarkness is not above zero; a custom value of 0 or -1 both fall
	/// back to this.
	/// </summary>
	public float defaultTerrainDetailDarkness;
	[HideInInspector]
	public float customTerrainDetailDarkness = -1f;

	public List<TerrainTypeColourRef> defaultTerrainTypeColourRefs;

	public List<PlayerColourRef> defaultPlayerColourRefs;

	[FormerlySerializedAs("defaultTerrainDecorationTextureRefs")]
	public List<TerrainDetailTextureRef> defaultTerrainDetailTextureRefs;

	[FormerlySerializedAs("defaultTerrainTypeDecorationSpecs")]
	public List<TerrainTypeDetailSpec> defaultTerrainTypeDetailSpecs;

	public List<TerrainOverlayTextureRef> defaultTerrainOverlayTextureRefs;

	public List<DynamicFloorTextureRef> defaultDynamicFloorTextureRefs;

	public List<BuildingTextureRef> defaultBuildingTextureRefs;

	public List<StructureTextureRef> defaultStructureTextureRefs;

	public List<LandRouteTextureRef> defaultLandRouteTextureRefs;

	[FormerlySerializedAs("defaultStructureDynamicSpecs")]
	public List<StructureDynamicSpec> defaultStructureDynamicFloorSpecs;

	public List<TrackTextureRef> defaultTrackTextureRefs;


	[HideInInspector]
	public List<TerrainTypeColourRef> customTerrainTypeColourRefs;

	[HideInInspector]
	public List<PlayerColourRef> customPlayerColourRefs;

	[HideInInspector]
	public List<TerrainTypeDetailSpec> customTerrainTypeDetailSpecs;

	[HideInInspector]
	public List<TerrainDetailTextureRef> customTerrainDetailTextureRefs;

	[HideInInspector]
	public List<TerrainOverlayTextureRef> customTerrainOverlayTextureRefs;

	[HideInInspector]
	public List<DynamicFloorTextureRef> customDynamicFloorTextureRefs;

	[HideInInspector]
	public List<BuildingTextureRef> customBuildingTextureRefs;

	[HideInInspector]
	public List<StructureTextureRef> customStructureTextureRefs;

	[HideInInspector]
	public List<LandRouteTextureRef> customLandRouteTextureRefs;

	[HideInInspector]
	public List<StructureDynamicSpec> customStructureDynamicSpecs;

	[HideInInspector]
	public List<TrackTextureRef> customTrackTextureRefs;

	
	//mapping of various enum types to their coordinates in the terrain atlas texture

	//find the color position in the color atlas
	[HideInInspector]
	public Rect emptyCoordRect;

	/// <summary>
	/// Colour atlas cell index per terrain, where cell n covers x pixels (n % 16) * 64 to +63 and y
	/// pixels (n / 16) * 64 to +63.
	/// </summary>
	[HideInInspector]
	public Dictionary<TerrainId, int> terrainColourIdDict = new Dictionary<TerrainId, int>(FloorTileLayerTerrainTypeComparer.instance);

	[HideInInspector]
	public Dictionary<TerrainId, Color> terrainColourDict = new Dictionary<TerrainId, Color>(FloorTileLayerTerrainTypeComparer.instance);

	[HideInInspector]
	public Dictionary<PlayerColourId, int> playerColourIdDict = new Dictionary<PlayerColourId, int>(PlayerColourIdComparer.instance);

	[HideInInspector]
	public Dictionary<PlayerColourId, Color> playerColourPrimaryColDict = new Dictionary<PlayerColourId, Color>(PlayerColourIdComparer.instance);

	[HideInInspector]
	public Dictionary<PlayerColourId, Color> playerColourSecondaryColDict = new Dictionary<PlayerColourId, Color>(PlayerColourIdComparer.instance);

	/// <summary>
	/// Detail rects are in atlas UV space with the anchor offset already added.
	/// </summary>
	[HideInInspector]
	public Dictionary<TerrainDetailId, Rect> terrainDetailFloorCoordDict = new Dictionary<TerrainDetailId, Rect>(TerrainDetailIdComparer.instance);

	[HideInInspector]
	public Dictionary<TerrainId, GlobalAssetManager.TerrainTypeDetailSpec> terrainTypeDetailSpecDict = new Dictionary<TerrainId, TerrainTypeDetailSpec>(FloorTileLayerTerrainTypeComparer.instance);

	[HideInInspector]
	public Dictionary<TerrainOverlayId, TerrainOverlayCoord> terrainOverlayFloorCoordDict = new Dictionary<TerrainOverlayId, TerrainOverlayCoord>(TerrainOverlayIdComparer.instance);

	[HideInInspector]
	public Dictionary<DynamicFloorId, Rect> dynamicFloorCoordDict = new Dictionary<DynamicFloorId, Rect>(DynamicFloorIdComparer.instance);

	[HideInInspector]
	public Dictionary<BuildingAge, Rect> buildingFloorCoordDict = new Dictionary<BuildingAge, Rect>(BuildingAgeComparer.instance);

	/// <summary>
	/// Holds Fixed entries for structures with their own packed texture, and Dynamic entries that
	/// borrow a dynamic floor rect.
	/// </summary>
	[HideInInspector]
	public Dictionary<StructureID, StructureCoord> structureFloorCoordDict = new Dictionary<StructureID, StructureCoord>(StructureIDComparer.instance);

	/// <summary>
	/// Path and road ids from the same LandRouteTextureRef point to the same rect.
	/// DisableLandRouteFloor and EnableLandRouteFloor swap this content in and out.
	/// </summary>
	[HideInInspector]
	public Dictionary<LandRouteID, Rect> landRouteFloorCoordDict = new Dictionary<LandRouteID, Rect>(LandRouteIDComparer.instance);

	[HideInInspector]
	public Dictionary<TrackID, Rect> trackFloorCoordDict = new Dictionary<TrackID, Rect>(TrackIDComparer.instance);


	//the decal atlas
	[SerializeField]
	public Texture2D customDetailTxr;

	// The atlas built at runtime by InitGame, kept so it can be destroyed when replaced.
	Texture2D createdDetailTxr;

	/// <summary>
	/// Working copy of baseColourTxr with the terrain and player cells painted in; created by
	/// InitGame and repainted by SetCustomTerrainColour.
	/// </summary>
	[SerializeField]
	Texture2D customBaseColourTxr;

	// The colour texture built at runtime by InitGame, kept so it can be destroyed when replaced.
	Texture2D createdBaseColourTxr;
	#endregion

	#region Object
	/// <summary>
	/// Render position specs keyed by an int id; GetTreeFieldTreePositionSpec checks the custom
	/// dictionary before this one.
	/// </summary>
	[HideInInspector]
	public Dictionary<int, TreeFieldTreeRenderPositionSpec> defaultTreeFieldRenderScaleRangeDict = new Dictionary<int, TreeFieldTreeRenderPositionSpec>();
	[HideInInspector]
	public Dictionary<int, TreeFieldTreeRenderPositionSpec> customTreeFieldRenderScaleRangeDict = new Dictionary<int, TreeFieldTreeRenderPositionSpec>();

	[HideInInspector]
	public Dictionary<int, PlantableFieldPlantableRenderPositionSpec> defaultPlantableFieldRenderScaleRangeDict = new Dictionary<int, PlantableFieldPlantableRenderPositionSpec>();
	[HideInInspector]
	public Dictionary<int, PlantableFieldPlantableRenderPositionSpec> customPlantableFieldRenderScaleRangeDict = new Dictionary<int, PlantableFieldPlantableRenderPositionSpec>();
	#endregion

	#region Floor Collider
	public List<UnitIdFloorColliderSpec> defaultFloorColliderUnitIdSpecs;

	[HideInInspector]
	public List<UnitIdFloorColliderSpec> customFloorColliderUnitIdSpecs;

	/// <summary>
	/// Unit ids left after applying the default and then the custom on/off specs in order; read by
	/// GetFloorColliderUnitId.
	/// </summary>
	[HideInInspector]
	public HashSet<UnitID> floorColliderUnitIdHash = new HashSet<UnitID>(UnitIDComparer.instance);

	public List<BuildingIdUtilityUnitFloorColliderSpec> defaultFloorColliderUtilityUnitSpecificBuildingIdSpecs;

	[HideInInspector]
	public List<BuildingIdUtilityUnitFloorColliderSpec> customFloorColliderUtilityUnitSpecificBuildingIdSpecs;

	[HideInInspector]
	public HashSet<BuildingID> floorColliderUtilityUnitSpecificBuildingIdHash = new HashSet<BuildingID>(BuildingIDComparer.instance);

	#endregion

	#region Paths
	public Texture2D defaultBotColourTxr;

	public Texture2D defaultBotRampTxr;

	[HideInInspector]
	public Texture2D customBotColourTxr;

	[HideInInspector]
	public Texture2D customBotRampTxr;
	#endregion

	#region UI
	//Texture Refs for the UI
	public GameObject iconPromptPfb;

	#endregion

	#endregion


	#region Material Info
	[Header ("Tree Materials")]
	public Material pineNormalMat;

	public Material pineFadeMat;

	public Material trunkNormalMat;

	public Material trunkFadeMat;

	[Header ("Natural Resource Materials")]
	public Material naturalResourceStoneNormalMat;

	public Material naturalResourceStoneFadeMat;

	public Material naturalResourceClayNormalMat;

	public Material naturalResourceClayFadeMat;

	public Material naturalResourceIronOreNormalMat;

	public Material naturalResourceIronOreFadeMat;

	public Material naturalResourceIronOre2NormalMat;

	public Material naturalResourceIronOre2FadeMat;

	public Material naturalResourceCoalNormalMat;

	public Material naturalResourceCoalFadeMat;

	public Material naturalResourceCoal2NormalMat;

	public Material naturalResourceCoal2FadeMat;

	public Material naturalResourceSaltNormalMat;

	public Material naturalResourceSaltFadeMat;

	public Material naturalResourceQuartzNormalMat;

	public Material naturalResourceQuartzFadeMat;

	public Material naturalResourceGoldNormalMat;

	public Material naturalResourceGoldFadeMat;

	public Material naturalResourceGold2NormalMat;

	public Material naturalResourceGold2FadeMat;

	[Header ("Map Materials")]
	public Shader waterSeaShd;

	public Shader waterSeaMapEditorShd;

	public Shader waterSeaMapShd;

	[Header ("Bridge Materials")]
	public Material ironBridgeMat;

	public Material ironBridgeValidMat;

	public Material ironBridgeInvalidMat;

	[Header ("Power Pack Materials")]
	public Material powerPackFullMat;

	public Material powerPackLowMat;

	public Material powerPackEmptyMat;

	public Material powerPackBlueMat;

	public Material powerPackRedMat;

	public Material powerPackYellowMat;
	#endregion

	#region Animation Curves
	[Header ("Item Movement Curves")]
	public AnimationCurve[] shelfMoveBackCrvs;

	public AnimationCurve shelfDropCrv;
	#endregion

	#region Fonts
	[Header ("Fonts")]
	public List<TMP_FontAsset> fontAssets = new List<TMP_FontAsset>();

	public float normalSize = 1f;

	public float largeSize = 1.3f;

	public float extraLargeSize = 1.6f;
	#endregion

	#region Scenarios
	[Header ("Scenarios")]
	/// <summary>
	/// Thumbnail to use if scenario does not have thumbnail.
	/// </summary>
	public Texture2D defaultScenarioThumbnail;

	/// <summary>
	/// Thumbnail to use if workshop scenario does not have thumbnail
	/// </summary>
	public Texture2D defaultWorkshopThumbnail;
	#endregion

	#region Mods
	[Header ("Mods")]
	/// <summary>
	/// Thumbnail to use if mod does not have thumbnail.
	/// </summary>
	public Texture2D defaultModThumbnail;

	/// <summary>
	/// Thumbnail to use if missing mod does not have thumbnail
	/// </summary>
	public Texture2D missingModThumbnail;
	#endregion

	/// <summary>
	/// Size of the decal atlas after packing, which PackTextures can change from the 8192 it is
	/// created at.
	/// </summary>
	[HideInInspector]
	public int customDetailAtlasWidth;

	[HideInInspector]
	public int customDetailAtlasHeight;

	public string debugStr = "";

	public float mainFloorContourFactor; //the contour factor value of the main floor shader

	#region SubAssets

	/// <summary>
	/// Maps a prefab's exact runtime type to its pool category in CreateCache; a prefab whose type
	/// is missing here makes the lookup throw KeyNotFoundException.
	/// </summary>
	public Dictionary<Type, SubAssetType> subAssetTypeDict = new Dictionary<Type, SubAssetType>
	{
		{typeof(TreeFieldTreeRender), SubAssetType.TreeFieldTree},
		{typeof(PlantableFieldPlantableRender), SubAssetType.PlantableFieldPlantable}
	};

	/// <summary>
	/// Members have the implicit values 0 and 1, which CreateCache passes straight on as pool
	/// category ids, below the 50 and 100 offsets used for resource categories.
	/// </summary>
	public enum SubAssetType
	{
		TreeFieldTree,
		PlantableFieldPlantable
	}

	public const int subAssetSurfaceDepositCatOffset = 50; //maskId + 50 to get the cat id
	public const int subAssetShaftMineCatOffset = 100; //maskId + 100 to get the cat id

	/// <summary>
	/// Prefab registered under its type's category, with subId passed as the pool's sub id.
	/// </summary>
	[Serializable]
	public class SubAssetListItem
	{
		public AssetPoolItem prefab;
		public int subId;
	}
	public List<SubAssetListItem> subAssets = new List<SubAssetListItem>();

	/// <summary>
	/// Surface deposit prefab; registered under category 50 plus the resource id, with amount
	/// passed as the sub id, so resource id 3 with amount 2 goes to category 53, sub id 2.
	/// </summary>
	[Serializable]
	public class NaturalResourceSubAssetListItem
	{
		public AssetPoolItem prefab;
		public NaturalResourceID naturalResourceTypeId;
		public int amount;
	}
	public List<NaturalResourceSubAssetListItem> naturalResourceSubAssets = new List<NaturalResourceSubAssetListItem>();

	/// <summary>
	/// Mine prefab; registered under category 100 plus the resource id, with a sub id chosen by
	/// isActiveMine.
	/// </summary>
	[Serializable]
	public class NaturalResourceMountainMineSubAssetListItem
	{
		public AssetPoolItem prefab;
		public NaturalResourceID naturalResourceTypeId;
		public bool isActiveMine;
	}
	public List<NaturalResourceMountainMineSubAssetListItem> naturalResourceMountainMineSubAssets = new List<NaturalResourceMountainMineSubAssetListItem>();

	#endregion

	public int debugCount = 0;

	#region Init
	/// <summary>
	/// Sets fonts to their normal scale and fills the default render specs for tree ids 7 and 9 and
	/// plantable ids 2 and 1. The trailing Reset clears custom state, so play starts from defaults.
	/// </summary>
	void Awake ()
	{
		SetTextScale(false);

		defaultTreeFieldRenderScaleRangeDict = new Dictionary<int, TreeFieldTreeRenderPositionSpec>(){
			{7, new TreeFieldTreeRenderPositionSpec(){minScale = 0.9f, maxScale = 1.1f, centreOffsetRange = new FloorVector2(0.1f, 0.1f)}},

			{9, new TreeFieldTreeRenderPositionSpec(){minScale = 1f, maxScale = 1.0f, centreOffsetRange = new FloorVector2(0.1f, 0.1f)}},
		};

		defaultPlantableFieldRenderScaleRangeDict = new Dictionary<int, PlantableFieldPlantableRenderPositionSpec>(){
			//produce 4 per tile, each with random position
			{2, new PlantableFieldPlantableRenderPositionSpec(){numPerTile = new FloorIntVector2(2, 2), isContinuous = true, doesCutCorners = false, centreOffset = new FloorVector2(0.1f, 0.0f), randomOffsetRange = new FloorVector2(0.03f, 0.03f)}},

			//produce 9 per tile, each with random position
			{1, new PlantableFieldPlantableRenderPositionSpec(){numPerTile = new FloorIntVector2(3, 3), isContinuous = true, doesCutCorners = true, randomOffsetRange = new FloorVector2(0.02f, 0.02f)}}
		};


		// Runs after the default dictionaries are assigned; Reset leaves those dictionaries
		// unchanged.
		Reset();
	}

	/// <summary>
	/// Reset destroys the textures InitGame made at runtime, which are not freed with this object,
	/// before the base singleton teardown.
	/// </summary>
	protected override void OnDestroy()
	{
		Reset();
		base.OnDestroy();
	}

    /// <summary>
    /// Nulls the custom override lists and textures listed here, so the next InitGame uses defaults
    /// for them. Textures built by InitGame are destroyed through the created* fields, which keeps
    /// any texture that was only assigned from outside. Darkness goes back to -1 and foam colour to
    /// transparent black, the values InitGame reads as unset.
    /// </summary>
    public void Reset()
	{
		customLandRouteTextureRefs = null;
		customTerrainTypeColourRefs = null;
		customBuildingTextureRefs = null;
		customStructureTextureRefs = null;
		customTerrainDetailTextureRefs = null;
		customTerrainOverlayTextureRefs = null;
		customTrackTextureRefs = null;
		customDynamicFloorTextureRefs = null;
		customStructureDynamicSpecs = null;
		customTerrainTypeDetailSpecs = null;
		customFloorColliderUnitIdSpecs = null;
		customFloorColliderUtilityUnitSpecificBuildingIdSpecs = null;
		// Destroy only runs on textures this class created; customDetailTxr is cleared below
		// either way.
		if (createdDetailTxr != null)
		{
			Destroy(createdDetailTxr);
			createdDetailTxr = null;
		}
        customDetailTxr = null;
		if (createdBaseColourTxr != null)
		{
			Destroy(createdBaseColourTxr);
			createdBaseColourTxr = null;
		}
		customBaseColourTxr = null;
		customBotColourTxr = null;
		customBotRampTxr = null;
		customWaterRamp = null;
		customWaterFoamColor = new Color(0, 0, 0, 0);
		customTerrainDetailDarkness = -1f;
	}

	/// <summary>
	/// Registers every serialized sub-asset prefab with AssetPoolManager under a category id: the
	/// SubAssetType value for plain sub-assets, 50 plus the resource id for deposits, and 100 plus
	/// the resource id for mines.
	/// </summary>
	public void CreateCache()
	{
		foreach (SubAssetListItem item in subAssets)
		{
			// The category comes from the prefab's runtime type, so each prefab in subAssets must
			// be a type listed in subAssetTypeDict.
			ResourceSingleton<AssetPoolManager>.Instance.RegisterSubAssetItem(item.prefab, (int)subAssetTypeDict[item.prefab.GetType()], item.subId);
		}

		foreach (NaturalResourceSubAssetListItem item in naturalResourceSubAssets)
		{
			ResourceSingleton<AssetPoolManager>.Instance.RegisterSubAssetItem(item.prefab, subAssetSurfaceDepositCatOffset + (int)item.naturalResourceTypeId, item.amount);
		}

		foreach (NaturalResourceMountainMineSubAssetListItem item in naturalResourceMountainMineSubAssets)
		{
			ResourceSingleton<AssetPoolManager>.Instance.RegisterSubAssetItem(item.prefab, subAssetShaftMineCatOffset + (int)item.naturalResourceTypeId, item.isActiveMine ? 101 : subAssetShaftMineCatOffset);
		}
	}

	/// <summary>
	/// Rebuilds the colour atlas, the decal atlas with its rect dictionaries, the floor collider
	/// sets and the bot textures from defaults plus any custom lists, then assigns the results to
	/// materials. Matched custom colour and land route entries are removed from their lists during
	/// the merge, so after one call those lists only hold the entries that were appended as new
	/// cells.
	/// </summary>
	public void InitGame()
	{
        #region Init general shaders
        // Restores the normal water shaders in case ChangeMapMode swapped them.
        waterSeaMat.shader = waterSeaShd;
		waterSeaMapEditorMat.shader = waterSeaMapEditorShd;
		#endregion

		float startTime = Time.realtimeSinceStartup;

		List<TexturePackingRef> texturePackingRefs = new List<TexturePackingRef>();

		#region Color Atlas
		terrainColourIdDict.Clear();
		terrainColourDict.Clear();

		// Frees the atlas from a previous InitGame before making a new one; createdBaseColourTxr
		// is replaced just below.
		if (createdBaseColourTxr != null)
		{
			Destroy(createdBaseColourTxr);
		}
		// Same size as baseColourTxr, with mipmaps and linear colour space, so the painted colours
		// are not gamma-converted.
		customBaseColourTxr = new Texture2D(baseColourTxr.width, baseColourTxr.height, TextureFormat.ARGB32, true, true);
		createdBaseColourTxr = customBaseColourTxr;
		// Point filtering keeps a cell's colour from blending with the cells next to it when
		// sampled.
		customBaseColourTxr.filterMode = FilterMode.Point;
		// Starts from the pixels of baseColourTxr, so any area not painted below keeps its
		// original content.
		customBaseColourTxr.SetPixels(baseColourTxr.GetPixels());



		// Terrain cells are numbered from 0 in list order; with 16 cells per row, id 17 gives x 1,
		// y 1, which covers pixels 64 to 127 on both axes.
		int colourAtlasId = 0;
		int count = 64;
        //generate terrain colours
		foreach (TerrainTypeColourRef defaultTerrainTypeColourRef in defaultTerrainTypeColourRefs)
		{
			Color col = defaultTerrainTypeColourRef.color;
			// The null-conditional gives null when no custom list is set, so the default colour is
			// kept.
			TerrainTypeColourRef _ref = customTerrainTypeColourRefs?.Find(_ =>
			{
				return _.terrainId == defaultTerrainTypeColourRef.terrainId;
			});
			if (_ref != null)
			{
				// Removing the match leaves only custom terrains that have no default in the list,
				// which the loop below appends after the default cells.
				customTerrainTypeColourRefs.Remove(_ref);

				col = _ref.color;
			}

			int x = colourAtlasId % 16;
			int y = Mathf.FloorToInt(colourAtlasId / 16f);

			for (int i = x * count; i < x * count + count; ++i)
			{
				for (int j = y * count; j < y * count + count; ++j)
				{
					customBaseColourTxr.SetPixel(i, j, col);
				}
			}

			terrainColourIdDict[defaultTerrainTypeColourRef.terrainId] = colourAtlasId;
			terrainColourDict[defaultTerrainTypeColourRef.terrainId] = col;


			++colourAtlasId;
		}

		// Custom-only terrains continue the numbering, so with 20 defaults the first extra gets id
		// 20, which is x 4, y 1, or pixels 256 to 319 by 64 to 127.
		if (customTerrainTypeColourRefs != null)
		{
			foreach (TerrainTypeColourRef _ref in customTerrainTypeColourRefs)
			{
				Color col = _ref.color;

				int x = colourAtlasId % 16;
				int y = Mathf.FloorToInt(colourAtlasId / 16f);

				for (int i = x * count; i < x * count + count; ++i)
				{
					for (int j = y * count; j < y * count + count; ++j)
					{
						customBaseColourTxr.SetPixel(i, j, _ref.color);
					}
				}

				terrainColourIdDict[_ref.terrainId] = colourAtlasId;
				terrainColourDict[_ref.terrainId] = col;

				++colourAtlasId;
			}
		}

		// Player cells start at id 32, the third row of cells (pixels 128 to 191 on y), whatever
		// the terrain count.
		colourAtlasId = 32;

		foreach (PlayerColourRef defaultPlayerColourRef in defaultPlayerColourRefs)
		{
			Color col = defaultPlayerColourRef.color1;
			Color col2 = defaultPlayerColourRef.color2;
			// Matched custom players replace both colours and leave the list, the same way terrain
			// matches do above.
			PlayerColourRef _ref = customPlayerColourRefs?.Find(_ =>
			{
				return _.playerId == defaultPlayerColourRef.playerId;
			});
			if (_ref != null)
			{
				customPlayerColourRefs.Remove(_ref);

				col = _ref.color1;
				col2 = _ref.color2;
			}

			// Only the primary colour is painted; the secondary colour is kept only in
			// playerColourSecondaryColDict.
			int x = colourAtlasId % 16;
			int y = Mathf.FloorToInt(colourAtlasId / 16f);

			for (int i = x * count; i < x * count + count; ++i)
			{
				for (int j = y * count; j < y * count + count; ++j)
				{
					customBaseColourTxr.SetPixel(i, j, col);
				}
			}


			playerColourIdDict[defaultPlayerColourRef.playerId] = colourAtlasId;
			playerColourPrimaryColDict[defaultPlayerColourRef.playerId] = col;
			playerColourSecondaryColDict[defaultPlayerColourRef.playerId] = col2;

			++colourAtlasId;
		}

		if (customPlayerColourRefs != null)
		{
			foreach (PlayerColourRef _ref in customPlayerColourRefs)
			{
				Color col = _ref.color1;
				Color col2 = _ref.color2;

				int x = colourAtlasId % 16;
				int y = Mathf.FloorToInt(colourAtlasId / 16f);

				for (int i = x * count; i < x * count + count; ++i)
				{
					for (int j = y * count; j < y * count + count; ++j)
					{
						customBaseColourTxr.SetPixel(i, j, _ref.color1);
					}
				}

				playerColourIdDict[_ref.playerId] = colourAtlasId;
				playerColourPrimaryColDict[_ref.playerId] = col;
				playerColourSecondaryColDict[_ref.playerId] = col2;

				++colourAtlasId;
			}
		}

		// Uploads the painted pixels and rebuilds the mipmaps so the lower levels match the new
		// cells.
		customBaseColourTxr.Apply(true);

		mainFloorMat.SetTexture("_BaseColour", customBaseColourTxr);
		waterSeaMat.SetTexture("_ColoursTex", customBaseColourTxr);
		waterSeaMapEditorMat.SetTexture("_ColoursTex", customBaseColourTxr);
		waterMarshMat.SetTexture("_ColoursTex", customBaseColourTxr);
		topFringeMat.SetTexture("_BaseColour", customBaseColourTxr);

		#endregion

		#region Decal Atlas

		float startTime2 = Time.realtimeSinceStartup;

		#region Texture Ref populating
		// Anchor offsets are measured in tiles of this many pixels; see the offset factor after
		// packing.
		int maxResolution = 128;

		int gridUnitResolution = maxResolution / 8;

		// The custom match is keyed by pathLandRouteId only; the replacing ref brings its own road
		// id and texture.
		foreach (LandRouteTextureRef defaultTextureRef in defaultLandRouteTextureRefs)
		{
			LandRouteTextureRef _ref = defaultTextureRef;

			if (customLandRouteTextureRefs != null)
			{
				LandRouteTextureRef _customRef = customLandRouteTextureRefs?.Find(customTextureRef =>
				{
					return customTextureRef.pathLandRouteId == defaultTextureRef.pathLandRouteId;
				});
				if (_customRef != null)
				{
					_ref = _customRef;
					customLandRouteTextureRefs.Remove(_customRef);
				}
			}




			texturePackingRefs.Add(new TexturePackingRef()
			{
				pathLandRouteId = _ref.pathLandRouteId,
				roadLandRouteId = _ref.roadLandRouteId,
				texture = _ref.texture
			});
		}

		// Custom land routes with no default counterpart are packed as new entries.
		if (customLandRouteTextureRefs != null)
		{
			foreach (LandRouteTextureRef _ref in customLandRouteTextureRefs)
			{
				texturePackingRefs.Add(new TexturePackingRef()
				{
					pathLandRouteId = _ref.pathLandRouteId,
					roadLandRouteId = _ref.roadLandRouteId,
					texture = _ref.texture
				});
			}
		}

        #region Enforce Building Texture Refs

        // Keyed by BuildingAge, so a custom ref for an age replaces the default and only one
        // texture per age is packed.
        Dictionary<BuildingAge,BuildingTextureRef> buildingRefs = new Dictionary<BuildingAge,BuildingTextureRef>(BuildingAgeComparer.instance);


		foreach (BuildingTextureRef defaultTextureRef in defaultBuildingTextureRefs)
		{
			buildingRefs[defaultTextureRef.buildingAge] = defaultTextureRef;
		}

		if (customBuildingTextureRefs != null)
		{
			foreach (BuildingTextureRef _ref in customBuildingTextureRefs)
			{
				buildingRefs[_ref.buildingAge] = _ref;
			}
		}

		foreach (KeyValuePair<BuildingAge,BuildingTextureRef> _kvp in buildingRefs)
		{
			// Buildings whose type has no info are not packed and get no rect.
			BuildingInfo info = _kvp.Key.buildingTypeId.ToInfo();
			if (info != null)
			{
				int minX = 0;
				int minY = 0;
				int maxX = 0;
				int maxY = 0;

				// Minimum over occupied base tiles, starting from 0, so the offset is never
				// negative; occupied x of -1, 0, 1 and y of -2 to 0 give an offset of (1, 2)
				// tiles.
				foreach (BuildingBaseOffset baseOffset in info.baseOffsets)
				{
					if (baseOffset.isOccupy)
					{
						if (baseOffset.coord.x < minX)
						{
							minX = baseOffset.coord.x;
						}
						if (baseOffset.coord.y < minY)
						{
							minY = baseOffset.coord.y;
						}

						if (baseOffset.coord.x > maxX)
						{
							maxX = baseOffset.coord.x;
						}
						if (baseOffset.coord.y > maxY)
						{
							maxY = baseOffset.coord.y;
						}
					}
				}
                texturePackingRefs.Add(new TexturePackingRef()
                {
                    offset = new FloorIntVector2(-minX, -minY),
					buildingAge = _kvp.Key,
                    texture = _kvp.Value.texture
                });
            }
        }

		#endregion

		#region Enforce Dynamic Floors Texture Refs

		// Dynamic floors are packed with no offset and keep their raw packed rect.
		Dictionary<DynamicFloorId,DynamicFloorTextureRef> dynamicFloorRefs = new Dictionary<DynamicFloorId,DynamicFloorTextureRef>(DynamicFloorIdComparer.instance);

		foreach (DynamicFloorTextureRef defaultTextureRef in defaultDynamicFloorTextureRefs)
		{
			dynamicFloorRefs[defaultTextureRef.dynamicFloorId] = defaultTextureRef;
		}

		if (customDynamicFloorTextureRefs != null)
		{
			foreach (DynamicFloorTextureRef _ref in customDynamicFloorTextureRefs)
			{
				dynamicFloorRefs[_ref.dynamicFloorId] = _ref;
			}
		}

		foreach (KeyValuePair<DynamicFloorId,DynamicFloorTextureRef> _kvp in dynamicFloorRefs)
		{
			texturePackingRefs.Add(new TexturePackingRef()
			{
				dynamicFloorId = _kvp.Key,
				texture = _kvp.Value.texture
			});
        }
        #endregion

        #region Enforce Structures Texture Refs

        Dictionary<StructureID, StructureTextureRef> structureRefs = new Dictionary<StructureID, StructureTextureRef>(StructureIDComparer.instance);


		foreach (StructureTextureRef defaultTextureRef in defaultStructureTextureRefs)
		{
			structureRefs[defaultTextureRef.structureId] = defaultTextureRef;
		}

		if (customStructureTextureRefs != null)
		{
			foreach (StructureTextureRef _ref in customStructureTextureRefs)
			{
				structureRefs[_ref.structureId] = _ref;
			}
		}

		foreach (KeyValuePair<StructureID, StructureTextureRef> _kvp in structureRefs)
		{
			// Structures use the same occupied-tile minimum as buildings, and those without info
			// are skipped.
			StructureInfo info = _kvp.Key.ToInfo();

			if (info != null)
			{
				int minX = 0;
				int minY = 0;
				int maxX = 0;
				int maxY = 0;

				foreach (BuildingBaseOffset baseOffset in info.baseOffsets)
				{
					if (baseOffset.isOccupy)
					{
						if (baseOffset.coord.x < minX)
						{
							minX = baseOffset.coord.x;
						}
						if (baseOffset.coord.y < minY)
						{
							minY = baseOffset.coord.y;
						}

						if (baseOffset.coord.x > maxX)
						{
							maxX = baseOffset.coord.x;
						}
						if (baseOffset.coord.y > maxY)
						{
							maxY = baseOffset.coord.y;
						}
					}
				}
                texturePackingRefs.Add(new TexturePackingRef()
                {
                    offset = new FloorIntVector2(-minX, -minY),
                    structureId = _kvp.Key,
                    texture = _kvp.Value.texture
                });
            }
        }

        #endregion

        #region Enforce Tracks Texture Refs

        Dictionary<TrackID, TrackTextureRef> trackRefs = new Dictionary<TrackID, TrackTextureRef>(TrackIDComparer.instance);


		foreach (TrackTextureRef defaultTextureRef in defaultTrackTextureRefs)
		{
			trackRefs[defaultTextureRef.trackId] = defaultTextureRef;
		}

		if (customTrackTextureRefs != null)
		{
			foreach (TrackTextureRef _ref in customTrackTextureRefs)
			{
				trackRefs[_ref.trackId] = _ref;
			}
		}

		foreach (KeyValuePair<TrackID, TrackTextureRef> _kvp in trackRefs)
		{
			// Tracks take the minimum over all base offsets, with no occupied check.
			TrackInfo info = _kvp.Key.ToInfo();
			if (info != null)
			{
				int minX = 0;
				int minY = 0;

				foreach (TrackBaseOffset baseOffset in info.baseOffsets)
				{
					if (baseOffset.coord.x < minX)
					{
						minX = baseOffset.coord.x;
					}
					if (baseOffset.coord.y < minY)
					{
						minY = baseOffset.coord.y;
					}
                }

				
				texturePackingRefs.Add(new TexturePackingRef()
				{
					offset = new FloorIntVector2(-minX, -minY),
					trackId = _kvp.Key,
					texture = _kvp.Value.texture
				});
			}
			
        }

        #endregion


        startTime2 = Time.realtimeSinceStartup;


        #region Enforce Details Texture Refs

        Dictionary<TerrainDetailId, TerrainDetailTextureRef> terrainDetailRefs = new Dictionary<TerrainDetailId, TerrainDetailTextureRef>(TerrainDetailIdComparer.instance);


		foreach (TerrainDetailTextureRef defaultTextureRef in defaultTerrainDetailTextureRefs)
		{
			terrainDetailRefs[defaultTextureRef.detailId] = defaultTextureRef;
		}

		if (customTerrainDetailTextureRefs != null)
		{
			foreach (TerrainDetailTextureRef _ref in customTerrainDetailTextureRefs)
			{
				terrainDetailRefs[_ref.detailId] = _ref;
			}
		}

		// Details get a zero offset except the two 3x3 water blobs, which are shifted by one tile
		// on each axis, or (1, 1).
		foreach (KeyValuePair<TerrainDetailId,TerrainDetailTextureRef> _kvp in terrainDetailRefs)
		{
            int minX = 0;
            int minY = 0;
			
			if (_kvp.Key == TerrainDetailId.WaterBlob3x3A
				|| _kvp.Key == TerrainDetailId.WaterBlob3x3B)
			{
				minX = -1;
				minY = -1;
			}

			texturePackingRefs.Add(new TexturePackingRef()
			{
				offset = new FloorIntVector2(-minX, -minY),
                detailId = _kvp.Key,
                texture = _kvp.Value.texture
            });
            
        }

        #endregion

        #region Enforce Terrain Detail Texture Refs
        // Per-terrain detail specs are only indexed here, custom replacing default by terrainId;
        // they add no texture to the atlas.
        terrainTypeDetailSpecDict.Clear();

		foreach (TerrainTypeDetailSpec defaultTerrainTypeDetailSpec in defaultTerrainTypeDetailSpecs)
		{
			terrainTypeDetailSpecDict[defaultTerrainTypeDetailSpec.terrainId] = defaultTerrainTypeDetailSpec;
		}

		if (customTerrainTypeDetailSpecs != null)
		{
			foreach (TerrainTypeDetailSpec _ref in customTerrainTypeDetailSpecs)
			{
				terrainTypeDetailSpecDict[_ref.terrainId] = _ref;
			}
		}

		#endregion

		#region Enforce Terrain Overlay Texture Refs

		// Overlays keep their isPadded flag through the packing ref into TerrainOverlayCoord.
		Dictionary<TerrainOverlayId, TerrainOverlayTextureRef> overlayRefs = new Dictionary<TerrainOverlayId, TerrainOverlayTextureRef>(TerrainOverlayIdComparer.instance);


		foreach (TerrainOverlayTextureRef defaultTextureRef in defaultTerrainOverlayTextureRefs)
		{
			overlayRefs[defaultTextureRef.overlayId] = defaultTextureRef;
		}

		if (customTerrainOverlayTextureRefs != null)
		{
			foreach (TerrainOverlayTextureRef _ref in customTerrainOverlayTextureRefs)
			{
				overlayRefs[_ref.overlayId] = _ref;
			}
		}

		foreach (KeyValuePair<TerrainOverlayId,TerrainOverlayTextureRef> _kvp in overlayRefs)
		{
			texturePackingRefs.Add(new TexturePackingRef()
			{
				overlayId = _kvp.Key,
				texture = _kvp.Value.texture,
				isPadded = _kvp.Value.isPadded
            });

        }
		#endregion

        #region Add I2 Empty Atlas
        // A fully transparent 128-pixel texture packed under TerrainDetailId.Empty; its rect is
        // also kept in emptyCoordRect.
        Texture2D emptyTxr = new Texture2D(maxResolution, maxResolution, TextureFormat.ARGB32, false);
		Color[] emptyCols = new Color[emptyTxr.width * emptyTxr.height];
		for (int i = 0; i < emptyCols.Length; ++i)
		{
			emptyCols[i] = Color.clear;
		}
		emptyTxr.SetPixels(emptyCols);
		texturePackingRefs.Add(new TexturePackingRef(){detailId = TerrainDetailId.Empty, texture = emptyTxr});
		#endregion
		#endregion

		startTime2 = Time.realtimeSinceStartup;

		#region Make Pack Texture
		// Frees the decal atlas from a previous InitGame before building a new one.
		if (createdDetailTxr != null)
		{
			Destroy(createdDetailTxr);
		}
		// Created at the maximum size with mipmaps; PackTextures resizes it to fit what is packed.
		customDetailTxr = new Texture2D(8192, 8192, TextureFormat.ARGB32, true);
		createdDetailTxr = customDetailTxr;




		float startTime4 = Time.realtimeSinceStartup;

		customDetailTxr.wrapMode = TextureWrapMode.Clamp;
		customDetailTxr.filterMode = FilterMode.Trilinear;

		startTime2 = Time.realtimeSinceStartup;

		startTime2 = Time.realtimeSinceStartup;

		startTime2 = Time.realtimeSinceStartup;

		// Textures are collected in the same order as texturePackingRefs because PackTextures
		// returns one rect per input in input order, and index i links each rect back to its ref.
		Texture2D[] textures = new Texture2D[texturePackingRefs.Count];
		for (int i = 0; i < texturePackingRefs.Count; ++i)
		{
			textures[i] = texturePackingRefs[i].texture;
		}

		startTime2 = Time.realtimeSinceStartup;

		// Packs with 8 pixels of padding between textures and a maximum size of 8192, and leaves
		// the atlas readable so the Apply call below can still run. The returned rects are UV
		// coordinates from 0 to 1.
		Rect[] atlasCoords = customDetailTxr.PackTextures(textures, 8, 8192, false);

		startTime2 = Time.realtimeSinceStartup;

		// Rect dictionaries are cleared before refilling, so ids dropped from the lists since the
		// last call lose their rect.
		terrainDetailFloorCoordDict.Clear();
		terrainOverlayFloorCoordDict.Clear();
		dynamicFloorCoordDict.Clear();
		buildingFloorCoordDict.Clear();
		structureFloorCoordDict.Clear();
		landRouteFloorCoordDict.Clear();
		
		// The atlas width cancels out, so both factors equal 128 / 4096 = 0.03125 UV per tile; an
		// offset of (1, 2) moves the rect by 0.03125 on x and 0.0625 on y.
		float widthOffsetFactor = maxResolution * (customDetailTxr.width / 4096f) / customDetailTxr.width;
		float heightOffsetFactor = maxResolution * (customDetailTxr.height / 4096f) / customDetailTxr.height;
	
		// The else-if order matches how each ref was built: the one id field that is set picks the
		// branch, and refs with none set are buildings.
		for (int i = 0; i < texturePackingRefs.Count; ++i)
		{
			TexturePackingRef texturePackingRef = texturePackingRefs[i];
			Rect atlasCoord = atlasCoords[i];

			if (texturePackingRef.detailId != TerrainDetailId._None)
			{
				terrainDetailFloorCoordDict[texturePackingRef.detailId] = new Rect(
					atlasCoord.x + texturePackingRef.offset.x * widthOffsetFactor,
					atlasCoord.y + texturePackingRef.offset.y * heightOffsetFactor, 
					atlasCoord.width, atlasCoord.height);

                // The Empty rect is also kept without an offset for direct use.
                if (texturePackingRef.detailId == TerrainDetailId.Empty)
                {
                    emptyCoordRect = atlasCoord;
                }

            }
			else if (texturePackingRef.overlayId != TerrainOverlayId._None)
			{
				terrainOverlayFloorCoordDict[texturePackingRef.overlayId] = new TerrainOverlayCoord()
				{
					rect = new Rect(
	                atlasCoord.x + texturePackingRef.offset.x * widthOffsetFactor,
					atlasCoord.y + texturePackingRef.offset.y * heightOffsetFactor,
					atlasCoord.width, atlasCoord.height),
					isPadded = texturePackingRef.isPadded
                };

			}
			else if (texturePackingRef.dynamicFloorId != DynamicFloorId._None)
			{
				// Dynamic floors and land routes store the packed rect as is, since their refs
				// carry no offset.
				dynamicFloorCoordDict[texturePackingRef.dynamicFloorId] = atlasCoord;
            }
			else if (texturePackingRef.pathLandRouteId != LandRouteID._None)
			{
				// One texture serves both ids, so path and road map to the same rect.
				landRouteFloorCoordDict[texturePackingRef.pathLandRouteId] = atlasCoord;
				landRouteFloorCoordDict[texturePackingRef.roadLandRouteId] = atlasCoord;
			}
			else if (texturePackingRef.structureId != StructureID.None)
			{
				// Structures with their own texture are Fixed; the dynamic spec loop below does
				// not override them.
				structureFloorCoordDict[texturePackingRef.structureId] = new StructureCoord()
				{
					floorType=StructureCoord.FloorType.Fixed,
					rect=new Rect(
					atlasCoord.x + texturePackingRef.offset.x * widthOffsetFactor,
					atlasCoord.y + texturePackingRef.offset.y * heightOffsetFactor,
					atlasCoord.width, atlasCoord.height)
				};
            }
			else if (texturePackingRef.trackId != TrackID._NONE)
			{

				Rect trackCoord = new Rect(
					atlasCoord.x + texturePackingRef.offset.x * widthOffsetFactor,
					atlasCoord.y + texturePackingRef.offset.y * heightOffsetFactor,
					atlasCoord.width, atlasCoord.height);

                trackFloorCoordDict[texturePackingRef.trackId] = trackCoord;

                // The slope-up curve variants have no texture of their own and reuse the flat
                // curve rect.
                if (texturePackingRef.trackId == TrackID.CURVE_LEFT)
				{
					trackFloorCoordDict[TrackID.SLOPE_UP_CURVE_LEFT] = trackCoord;
				}
				else if (texturePackingRef.trackId == TrackID.CURVE_RIGHT)
				{
					trackFloorCoordDict[TrackID.SLOPE_UP_CURVE_RIGHT] = trackCoord;
				}


            }
			else
			{
				// Fallthrough for building refs, which carry only buildingAge.
				buildingFloorCoordDict[texturePackingRef.buildingAge] = new Rect(
					atlasCoord.x + texturePackingRef.offset.x * widthOffsetFactor,
					atlasCoord.y + texturePackingRef.offset.y * heightOffsetFactor,
					atlasCoord.width, atlasCoord.height);
            }
		}
		
		

		// Structures are mapped to dynamic floors, custom specs replacing defaults per structure
		// id.
		Dictionary<StructureID, DynamicFloorId> dynamicFloorStructureRefs = new Dictionary<StructureID, DynamicFloorId>(StructureIDComparer.instance);


		foreach (StructureDynamicSpec defaultTextureRef in defaultStructureDynamicFloorSpecs)
		{
			dynamicFloorStructureRefs[defaultTextureRef.structureId] = defaultTextureRef.dynamicFloorId;
		}

		if (customStructureDynamicSpecs != null)
		{
			foreach (StructureDynamicSpec _ref in customStructureDynamicSpecs)
			{
				dynamicFloorStructureRefs[_ref.structureId] = _ref.dynamicFloorId;
			}
		}

		foreach (KeyValuePair<StructureID, DynamicFloorId> _kvp in dynamicFloorStructureRefs)
		{
			// A structure that already has a Fixed entry keeps it; otherwise it gets a Dynamic
			// entry using its dynamic floor's rect. The dynamic floor id must have a packed
			// texture or the indexer throws KeyNotFoundException.
			if (!structureFloorCoordDict.ContainsKey(_kvp.Key))
			{
				structureFloorCoordDict[_kvp.Key] = new StructureCoord()
				{
					floorType = StructureCoord.FloorType.Dynamic,
					rect = dynamicFloorCoordDict[_kvp.Value]
				};
			}
        }
        #endregion

        startTime4 = Time.realtimeSinceStartup;
        // Uploads the packed atlas and rebuilds its mipmaps before it is handed to the materials.
        customDetailTxr.Apply(true);



        // Read after packing, because PackTextures can shrink the atlas below 8192.
        customDetailAtlasWidth = customDetailTxr.width;
		customDetailAtlasHeight = customDetailTxr.height;

		// The same atlas serves as the detail, highlight and overlay texture on all floor, bridge,
		// water and overlay materials, so the rects above are valid on each of them.
		mainFloorMat.SetTexture("_DetailTex", customDetailTxr);
		mainFloorWoodenRoadBridgeMat.SetTexture("_DetailTex", customDetailTxr);
		mainFloorIronRoadBridgeMat.SetTexture("_DetailTex", customDetailTxr);
		mainFloorSteelRoadBridgeMat.SetTexture("_DetailTex", customDetailTxr);
		waterSeaMat.SetTexture("_HighlightTex", customDetailTxr);
		waterSeaMapEditorMat.SetTexture("_HighlightTex", customDetailTxr);
		waterMarshMat.SetTexture("_HighlightTex", customDetailTxr);
		overlayMat.SetTexture("_OverlayTex", customDetailTxr);

		// A custom darkness counts only when above zero; the -1 set by Reset and a custom 0 both
		// give the default.
		mainFloorMat.SetFloat("_DetailDarkness", (customTerrainDetailDarkness > 0f ? customTerrainDetailDarkness : defaultTerrainDetailDarkness));
		// A null custom ramp falls back to the default ramp.
		waterSeaMat.SetTexture("_Ramp", this.customWaterRamp != null ? this.customWaterRamp : this.defaultWaterRamp);
		// Transparent black means no custom foam colour, so a custom colour of exactly (0, 0, 0,
		// 0) cannot be chosen.
		waterSeaMat.SetColor("_Color", customWaterFoamColor != new Color(0, 0, 0, 0) ? customWaterFoamColor : defaultWaterFoamColor);
		
		// Every InitGame starts with contour lines off.
		ChangeContourMode(false);


		#endregion


		#region Floor Collider


		// Default specs are applied first and custom specs after, each in list order, so a later
		// entry wins: a unit added by a default spec is removed again by a custom spec with isOn
		// false.
		floorColliderUnitIdHash.Clear();

		foreach (var spec in defaultFloorColliderUnitIdSpecs)
		{
			if (spec.isOn)
			{
				floorColliderUnitIdHash.Add(spec.unitId);
			}
			else
			{
				floorColliderUnitIdHash.Remove(spec.unitId);
			}
		}
		if (customFloorColliderUnitIdSpecs != null)
		{
			foreach (var spec in customFloorColliderUnitIdSpecs)
			{
				if (spec.isOn)
				{
					floorColliderUnitIdHash.Add(spec.unitId);
				}
				else
				{
					floorColliderUnitIdHash.Remove(spec.unitId);
				}
			}
		}

		// Building ids use the same rule: defaults first, then custom, and the last spec for an id
		// decides.
		floorColliderUtilityUnitSpecificBuildingIdHash.Clear();

		foreach (var spec in defaultFloorColliderUtilityUnitSpecificBuildingIdSpecs)
		{
			if (spec.isOn)
			{
				floorColliderUtilityUnitSpecificBuildingIdHash.Add(spec.buildingId);
			}
			else
			{
				floorColliderUtilityUnitSpecificBuildingIdHash.Remove(spec.buildingId);
			}
		}
		if (customFloorColliderUtilityUnitSpecificBuildingIdSpecs != null)
		{
			foreach (var spec in customFloorColliderUtilityUnitSpecificBuildingIdSpecs)
			{
				if (spec.isOn)
				{
					floorColliderUtilityUnitSpecificBuildingIdHash.Add(spec.buildingId);
				}
				else
				{
					floorColliderUtilityUnitSpecificBuildingIdHash.Remove(spec.buildingId);
				}
			}
		}

		#endregion

		#region Bot Colours

		// Custom bot textures are applied so pixel changes made on them before this call reach the
		// GPU; when null, the defaults are used.
		if (customBotColourTxr != null)
		{
			customBotColourTxr.Apply(true);
		}
		if (customBotRampTxr != null)
		{
			customBotRampTxr.Apply(true);
		}
		botMainMat.SetTexture("_MainTex", customBotColourTxr != null ? customBotColourTxr : defaultBotColourTxr);
		botMainMat.SetTexture("_Ramp", customBotRampTxr != null ? customBotRampTxr : defaultBotRampTxr);

		#endregion

	}

	/// <summary>
	/// Turns contour lines off, puts back the normal sea shader that ChangeMapMode may have
	/// swapped, and clears custom state through Reset, which also destroys the atlases built by
	/// InitGame.
	/// </summary>
	public void UnInitGame()
	{
        mainFloorMat.SetFloat(ContourFactor, 0f);
		waterSeaMat.shader = waterSeaShd;

		customFloorColliderUnitIdSpecs = null;
		customFloorColliderUtilityUnitSpecificBuildingIdSpecs = null;

		Reset();
    }

	#endregion


	#region Customization

	/// <summary>
	/// Repaints one terrain's 64-pixel cell in the colour atlas and records the colour. The terrain
	/// must already have a cell from InitGame, or the dictionary lookup throws
	/// KeyNotFoundException, and customBaseColourTxr must exist.
	/// </summary>
	public void SetCustomTerrainColour(TerrainId terrainId, Color col)
	{
		int count = 64;

		// Uses the same cell layout as InitGame: id 5 is x 5, y 0, so pixels 320 to 383 by 0 to
		// 63.
		int colourAtlasId = terrainColourIdDict[terrainId];

		int x = colourAtlasId % 16;
		int y = Mathf.FloorToInt(colourAtlasId / 16f);

		for (int i = x * count; i < x * count + count; ++i)
		{
			for (int j = y * count; j < y * count + count; ++j)
			{
				customBaseColourTxr.SetPixel(i, j, col);
			}
		}

		terrainColourDict[terrainId] = col;

		// Uploads the change and rebuilds the mipmaps at once, so each call costs a full texture
		// upload.
		customBaseColourTxr.Apply(true);
    }
    #endregion

    #region Text Scale
    /// <summary>
    /// Sets the face scale on every listed font to largeSize when on or normalSize when off. Each
    /// TextMeshProUGUI in the scene is then marked dirty so it rebuilds with the new scale.
    /// </summary>
    public void SetTextScale(bool isOn)
	{
		foreach (var fontAsset in fontAssets)
		{
			// The face info is read into a local, changed and assigned back, so the new scale is
			// stored on the font asset.
			var faceInfo = fontAsset.faceInfo;
			faceInfo.scale = isOn ? largeSize : normalSize;
			fontAsset.faceInfo = faceInfo;
			// This search runs once per font asset, so the scene's text is rebuilt that many
			// times.
			foreach (TextMeshProUGUI text in FindObjectsOfType<TextMeshProUGUI>())
			{
				text.SetAllDirty();
			}
		}
	}
    #endregion

  #region Mode
  /// <summary>
  /// Swaps both water materials to the map shader when on, and back to their own shaders when off.
  /// </summary>
  public void ChangeMapMode(bool isOn)
  {
    waterSeaMat.shader = isOn ? waterSeaMapShd : waterSeaShd;
    waterSeaMapEditorMat.shader = isOn ? waterSeaMapShd : waterSeaMapEditorShd;
  }
  #endregion

  #region Customisation

  #region Sub
  /// <summary>
  /// Moves the land route rects into a saved copy and empties the live dictionary, so lookups find
  /// no land route floor until EnableLandRouteFloor. Calls must alternate: a second call in a row
  /// would copy the already-empty dictionary over the saved one.
  /// </summary>
  public void DisableLandRouteFloor()
  {
    disabledLandRouteFloorCoordDict = new Dictionary<LandRouteID, Rect>(landRouteFloorCoordDict);
    landRouteFloorCoordDict.Clear();
  }

  /// <summary>
  /// Holds the rects saved by DisableLandRouteFloor until EnableLandRouteFloor copies them back and
  /// clears this.
  /// </summary>
  Dictionary<LandRouteID, Rect> disabledLandRouteFloorCoordDict = new Dictionary<LandRouteID, Rect>(LandRouteIDComparer.instance);

  /// <summary>
  /// Replaces the live land route rects with the saved ones; called without a prior disable, it
  /// leaves the dictionary empty.
  /// </summary>
  public void EnableLandRouteFloor()
  {
    landRouteFloorCoordDict.Clear();
    foreach (KeyValuePair<LandRouteID, Rect> _kvp in disabledLandRouteFloorCoordDict)
    {
      landRouteFloorCoordDict[_kvp.Key] = _kvp.Value;
    }
    disabledLandRouteFloorCoordDict.Clear();
  }
  #endregion

  /// <summary>
  /// When on, applies mainFloorContourFactor to the floor shader; when off, sets the factor to 0.
  /// </summary>
  public void ChangeContourMode(bool isOn)
	{
		mainFloorMat.SetFloat(ContourFactor, isOn ? mainFloorContourFactor : 0f);
	}

    

    #endregion

    #region TreeField

    /// <summary>
    /// Looks in the custom dictionary, then the default one filled in Awake; an unknown id gets a
    /// new default-constructed spec.
    /// </summary>
    public TreeFieldTreeRenderPositionSpec GetTreeFieldTreePositionSpec(int id)
	{
		TreeFieldTreeRenderPositionSpec spec;
		if (customTreeFieldRenderScaleRangeDict.TryGetValue(id, out spec))
		{
			return spec;
		}
		else if (defaultTreeFieldRenderScaleRangeDict.TryGetValue(id, out spec))
		{
			return spec;
		}

		return new TreeFieldTreeRenderPositionSpec();
	}
	#endregion

	#region PlantableField

	/// <summary>
	/// Same lookup order as the tree spec: custom, then default, then a new default-constructed
	/// spec.
	/// </summary>
	public PlantableFieldPlantableRenderPositionSpec GetPlantableFieldPlantablePositionSpec(int id)
	{
		PlantableFieldPlantableRenderPositionSpec spec;
		if (customPlantableFieldRenderScaleRangeDict.TryGetValue(id, out spec))
		{
			return spec;
		}
		else if (defaultPlantableFieldRenderScaleRangeDict.TryGetValue(id, out spec))
		{
			return spec;
		}

		return new PlantableFieldPlantableRenderPositionSpec();
	}

	#endregion

	#region Floor Collider

	/// <summary>
	/// True only for unit ids left on after InitGame applied the default and then the custom specs.
	/// </summary>
	public bool GetFloorColliderUnitId(UnitID unitId)
	{
		return floorColliderUnitIdHash.Contains(unitId);
	}

	public bool GetFloorColliderUtilityUnitSpecificBuildingId(BuildingID buildingId)
	{
		return floorColliderUtilityUnitSpecificBuildingIdHash.Contains(buildingId);
	}
	#endregion

	/// <summary>
	/// Counts calls in debugCount and puts GetDebugTexture's result into the floor material's
	/// _BaseColour slot, replacing the atlas set by InitGame.
	/// </summary>
	public void DebugDeleteMainTexture()
	{
		debugCount++;
		mainFloorMat.SetTexture("_BaseColour", GetDebugTexture());
	}

	public Texture2D GetDebugTexture()
	{
        return null;
    }

	#region DLC
	#region TerrainTypeColourRef
	/// <summary>
	/// Colour for one terrain; a custom entry with a terrainId that has a default entry replaces
	/// that default's cell, and any other custom entry gets a new cell.
	/// </summary>
	[Serializable]
	public class TerrainTypeColourRef
	{
		[FormerlySerializedAs("terrainType")]
		public TerrainId terrainId;

		public Color color;
	}
	#endregion

	#region PlayerColourRef
	/// <summary>
	/// Two colours per player; only color1 is painted into the atlas, while both go into the colour
	/// dictionaries.
	/// </summary>
	[Serializable]
	public class PlayerColourRef
	{
		public PlayerColourId playerId;

		[FormerlySerializedAs("color")]
		public Color color1;

		public Color color2;
	}
	#endregion

	#region TerrainDetailTextureRef
	/// <summary>
	/// Texture for one detail id; a custom entry replaces the default with the same id before
	/// packing.
	/// </summary>
	[Serializable]
	public class TerrainDetailTextureRef
	{
		[FormerlySerializedAs("decorationId")]
		public TerrainDetailId detailId;

		public Texture2D texture;
	}
	#endregion

	#region TerrainTypeDetailSpec
	/// <summary>
	/// InitGame only indexes these by terrainId into terrainTypeDetailSpecDict; frequency and
	/// detailIds are passed on unchanged.
	/// </summary>
	[Serializable]
	public class TerrainTypeDetailSpec
	{
		[FormerlySerializedAs("terrainType")]
		public TerrainId terrainId;

		public float frequency;

		[FormerlySerializedAs("decorationIds")]
		[FormerlySerializedAs("decorationId")]
		public List<TerrainDetailId> detailIds;
	}
	#endregion

	#region TerrainOverlayTextureRef
	/// <summary>
	/// Overlay texture plus a flag that InitGame copies into the overlay's TerrainOverlayCoord.
	/// </summary>
	[Serializable]
	public class TerrainOverlayTextureRef
	{
		public TerrainOverlayId overlayId;

		public Texture2D texture;

        public bool isPadded;
	}

	/// <summary>
	/// Atlas rect for an overlay in UV space, with the isPadded flag from its texture ref.
	/// </summary>
	[Serializable]
	public class TerrainOverlayCoord
	{
		public bool isPadded;

		public Rect rect;
	}
	#endregion

	#region DynamicFloorTextureRef
	/// <summary>
	/// Packed with no offset; its rect is also borrowed by structures listed in the dynamic floor
	/// specs.
	/// </summary>
	[Serializable]
	public class DynamicFloorTextureRef
	{
		public DynamicFloorId dynamicFloorId;
		public Texture2D texture;
	}
	#endregion

	#region FloorBuildingTextureRef
	/// <summary>
	/// Texture per BuildingAge; packed only when the building type has info, with an offset from
	/// its occupied base tiles.
	/// </summary>
	[Serializable]
	public class BuildingTextureRef
	{
		public BuildingAge buildingAge;

		public Texture2D texture;
	}
	#endregion

	#region StructureTextureRef
	[Serializable]
	public class StructureTextureRef
	{
		public StructureID structureId;

		public Texture2D texture;
	}
	#endregion

	#region StructureDynamicSpec
	/// <summary>
	/// Lets a structure without its own texture use a dynamic floor's rect; ignored for structures
	/// that have one.
	/// </summary>
	[Serializable]
	public class StructureDynamicSpec
	{
		public StructureID structureId;
		public DynamicFloorId dynamicFloorId;
	}
	#endregion

	#region StructureCoord
	/// <summary>
	/// Fixed rects come from the structure's own texture with the anchor offset added; Dynamic
	/// rects are the borrowed dynamic floor rect with no offset.
	/// </summary>
	[Serializable]
	public class StructureCoord
	{
		public FloorType floorType;

		public Rect rect;

		public enum FloorType
		{
			Dynamic,
			Fixed
		}
	}
	#endregion

	#region LandRoudTextureRef
	/// <summary>
	/// One texture for a path id and a road id; custom entries are matched to defaults by the path
	/// id only.
	/// </summary>
	[Serializable]
	public class LandRouteTextureRef
	{
		public LandRouteID pathLandRouteId;

		public LandRouteID roadLandRouteId;

		public Texture2D texture;
	}
	#endregion

	#region TrackTextureRef
	/// <summary>
	/// Texture per track id; its offset comes from the minimum over all the track's base offsets.
	/// </summary>
	[Serializable]
	public class TrackTextureRef
	{
		public TrackID trackId;

		public Texture2D texture;
	}
	#endregion
	#endregion

	#region Floor Collider
	/// <summary>
	/// With isOn true the unit id is added to the collider set, with false it is removed; specs
	/// apply in list order, defaults first.
	/// </summary>
	[Serializable]
	public class UnitIdFloorColliderSpec
    {
		public UnitID unitId;
		public bool isOn;
	}

	/// <summary>
	/// Same add-or-remove rule as the unit spec, applied to the building id set.
	/// </summary>
	[Serializable]
	public class BuildingIdUtilityUnitFloorColliderSpec
	{
		public BuildingID buildingId;
		public bool isOn;
	}

	#endregion
}
