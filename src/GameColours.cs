/*
 * Holds the game's colour settings as serialized fields and palette lists, and turns a pair of
 * endpoint colours into one colour by picking a point between them. Awake copies each palette list
 * into a dictionary keyed by ColourRangeID, and the fir, cypress, cactus and gum getters read
 * floraColourDict, so they depend on Awake having run first. Most getters take a seed and reseed
 * Unity's shared Random before drawing, so a given seed and pair of endpoints always yields the
 * same shade. The unseeded overloads draw from whatever state Random is left in. GetRandomWater
 * blends two seeded picks by depth, and GetMedalColour maps a medal type to its field.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameColours : ResourceSingleton<GameColours> {
    /// <summary>
    /// Fills each dictionary from its list by walking indices from last to first. When two entries
    /// share an id, the one earlier in the list is written last and wins. Running it again
    /// overwrites keys rather than adding to them. Until it runs, the dictionaries are empty, and a
    /// lookup by indexer throws KeyNotFoundException.
    /// </summary>
    void Awake()
    {
        // The condition tests i before decrementing it, so with a Count of 3 the body sees 2, 1,
        // 0, and an empty list skips the loop entirely.
        for (int i = environmentColourList.Count; i-- > 0; ) {
            environmentColourDict[environmentColourList[i].id] = environmentColourList[i];
        }

        for (int i = floraColourList.Count; i-- > 0; ) {
            floraColourDict[floraColourList[i].id] = floraColourList[i];
        }

        for (int i = rocksColourList.Count; i-- > 0; ) {
            rocksColourDict[rocksColourList[i].id] = rocksColourList[i];
        }
    }

    //WATER + ICE
    public Color32 ICE_1 = new Color32(10, 105, 25, 255);
    public Color32 ICE_2 = new Color32(0, 100, 20, 255);
    public Color32 WATER_1 = new Color32(10, 105, 25, 255);
    public Color32 WATER_2 = new Color32(0, 100, 20, 255);
    public Color32 FISH_WATER_1 = new Color32(10, 105, 25, 255);
    public Color32 FISH_WATER_2 = new Color32(0, 100, 20, 255);
    public Color32 DEEP_WATER = new Color32(0, 100, 20, 255);
    public Color32 DEEP_WATER_1 = new Color32(0, 100, 20, 255);
    public Color32 DEEP_WATER_2 = new Color32(0, 100, 20, 255);
    /// <summary>
    /// GetRandomWall passes WALL_MINIMUM as col1 and WALL_MAXIMUM as col2, so a random draw of 1
    /// gives WALL_MINIMUM and a draw of 0 gives WALL_MAXIMUM.
    /// </summary>
    public Color32 WALL_MINIMUM = new Color32(0, 0, 0, 255);
    public Color32 WALL_MAXIMUM = new Color32(0, 0, 0, 255);

    //TREES//
    [Header("Trees")]
    public Color32 FIR_TREE_1 = new Color32(10, 105, 25, 255);
    public Color32 FIR_TREE_2 = new Color32(0, 100, 20, 255);
    public Color32 CYPRESS_TREE_1 = new Color32(10, 105, 25, 255);
    public Color32 CYPRESS_TREE_2 = new Color32(0, 100, 20, 255);
    /// <summary>
    /// The oak, banana and coconut pairs are read directly by their getters below, while the fir,
    /// cypress, cactus and gum getters take their range from floraColourDict instead.
    /// </summary>
    public Color32 OAK_TREE_1 = new Color32(10, 105, 25, 255);
    public Color32 OAK_TREE_2 = new Color32(0, 100, 20, 255);
    public Color32 CACTUS_TREE_1 = new Color32(10, 105, 25, 255);
    public Color32 CACTUS_TREE_2 = new Color32(0, 100, 20, 255);
    public Color32 BANANA_TREE_1 = new Color32(10, 105, 25, 255);
    public Color32 BANANA_TREE_2 = new Color32(0, 100, 20, 255);
    public Color32 COCONUT_TREE_1 = new Color32(10, 105, 25, 255);
    public Color32 COCONUT_TREE_2 = new Color32(0, 100, 20, 255);
    public Color32 GUM_TREE_1 = new Color32(10, 105, 25, 255);
    public Color32 GUM_TREE_2 = new Color32(0, 100, 20, 255);

    // The asset's palettes: the ten flora and ten rock ranges the editor's flora panel offers (FLORA_1 and ROCK_1 are its
    // first choices); the colours are placeholders.
    [Header("Colour Palettes")]
    public List<ColourRange> floraColourList = new List<ColourRange> {
        new ColourRange { id = ColourRangeID.FLORA_1, minCol = new Color32(30, 100, 30, 255), maxCol = new Color32(15, 80, 20, 255) },
        new ColourRange { id = ColourRangeID.FLORA_2, minCol = new Color32(40, 110, 35, 255), maxCol = new Color32(20, 90, 25, 255) },
        new ColourRange { id = ColourRangeID.FLORA_3, minCol = new Color32(10, 105, 25, 255), maxCol = new Color32(0, 100, 20, 255) },
        new ColourRange { id = ColourRangeID.FLORA_4, minCol = new Color32(50, 120, 40, 255), maxCol = new Color32(30, 100, 30, 255) },
        new ColourRange { id = ColourRangeID.FLORA_5, minCol = new Color32(60, 125, 45, 255), maxCol = new Color32(40, 105, 35, 255) },
        new ColourRange { id = ColourRangeID.FLORA_6, minCol = new Color32(70, 130, 50, 255), maxCol = new Color32(50, 110, 40, 255) },
        new ColourRange { id = ColourRangeID.FLORA_7, minCol = new Color32(80, 135, 55, 255), maxCol = new Color32(60, 115, 40, 255) },
        new ColourRange { id = ColourRangeID.FLORA_8, minCol = new Color32(90, 140, 60, 255), maxCol = new Color32(70, 120, 45, 255) },
        new ColourRange { id = ColourRangeID.FLORA_9, minCol = new Color32(110, 130, 60, 255), maxCol = new Color32(90, 110, 45, 255) },
        new ColourRange { id = ColourRangeID.FLORA_10, minCol = new Color32(130, 120, 60, 255), maxCol = new Color32(110, 100, 45, 255) },
    };
    /// <summary>
    /// Keyed copy of floraColourList, built by Awake and empty until then.
    /// </summary>
    public Dictionary<ColourRangeID, ColourRange> floraColourDict = new Dictionary<ColourRangeID, ColourRange>();
    public List<ColourRange> rocksColourList = new List<ColourRange> {
        new ColourRange { id = ColourRangeID.ROCK_1, minCol = new Color32(190, 185, 180, 255), maxCol = new Color32(170, 165, 160, 255) },
        new ColourRange { id = ColourRangeID.ROCK_2, minCol = new Color32(175, 170, 165, 255), maxCol = new Color32(155, 150, 145, 255) },
        new ColourRange { id = ColourRangeID.ROCK_3, minCol = new Color32(160, 155, 150, 255), maxCol = new Color32(140, 135, 130, 255) },
        new ColourRange { id = ColourRangeID.ROCK_4, minCol = new Color32(145, 140, 135, 255), maxCol = new Color32(125, 120, 115, 255) },
        new ColourRange { id = ColourRangeID.ROCK_5, minCol = new Color32(130, 125, 120, 255), maxCol = new Color32(110, 105, 100, 255) },
        new ColourRange { id = ColourRangeID.ROCK_6, minCol = new Color32(115, 110, 105, 255), maxCol = new Color32(95, 90, 85, 255) },
        new ColourRange { id = ColourRangeID.ROCK_7, minCol = new Color32(100, 95, 90, 255), maxCol = new Color32(80, 75, 70, 255) },
        new ColourRange { id = ColourRangeID.ROCK_8, minCol = new Color32(85, 80, 75, 255), maxCol = new Color32(65, 60, 55, 255) },
        new ColourRange { id = ColourRangeID.ROCK_9, minCol = new Color32(140, 120, 95, 255), maxCol = new Color32(120, 100, 80, 255) },
        new ColourRange { id = ColourRangeID.ROCK_10, minCol = new Color32(120, 95, 75, 255), maxCol = new Color32(100, 75, 60, 255) },
    };
    /// <summary>
    /// Keyed copy of rocksColourList, built by Awake and empty until then.
    /// </summary>
    public Dictionary<ColourRangeID, ColourRange> rocksColourDict = new Dictionary<ColourRangeID, ColourRange>();

    //ENVIRONMENT//
    [Header("Deprecated")]
    public List<ColourRange> environmentColourList;
    /// <summary>
    /// Keyed copy of environmentColourList, filled in Awake. The list has no initializer here, so
    /// its entries come only from serialized data.
    /// </summary>
    public Dictionary<ColourRangeID, ColourRange> environmentColourDict = new Dictionary<ColourRangeID, ColourRange>();

    [Header("UI")]
    public Color UI_PORT_BOAT_CURRENT;
    public Color32 UI_DEFAULT_CAPACITY;
    public Color32 UI_FULL_CAPACITY;
    public Color32 FULL_SUPPLY;
    public Color32 NEED_SUPPLY;
    public Color32 LOW_SUPPLY;
    public Color32 LOW_SUPPLY_FLASH1;
    public Color32 LOW_SUPPLY_FLASH2;
    public Color32 EMPTY_SUPPLY;

    [Header("UI")]
    public Color32 UI_NAT_RES_STONE;
    public Color32 UI_NAT_RES_COAL;
    public Color32 UI_NAT_RES_IRON_ORE;
    public Color32 UI_NAT_RES_SALT;
    public Color32 UI_NAT_RES_QUARTZ;
    public Color32 UI_NAT_RES_CLAY;
    public Color32 UI_NAT_RES_GOLD;

    public Color MONUMENT_BOOST;

    [Header("Medals")]
    public Color32 MEDAL_GOLD;
    public Color32 MEDAL_SILVER;
    public Color32 MEDAL_BRONZE;
    public Color32 MEDAL_NONE;

    [Header("Route Overlays")]
    public Color32 ROUTE_OVERLAY_ITEM_ROUTE_SO_FAR;
    public Color32 ROUTE_OVERLAY_ITEM_ROUTE_TO_GO;
    public Color32 ROUTE_OVERLAY_ITEM_ROUTE_ALL_GOOD;
    public Color32 ROUTE_OVERLAY_ITEM_ROUTE_ALL_WARNING;
    public Color32 ROUTE_OVERLAY_ITEM_ROUTE_ALL_ALERT;

    public Color32 ROUTE_OVERLAY_HARBOUR_ROUTES;
    public Color32 ROUTE_OVERLAY_BUILDING_ITEMS_IN;
    public Color32 ROUTE_OVERLAY_BUILDING_ITEMS_OUT;

    [Header("Highlight Overlays")]
    public Color32 HIGHLIGHT_FISH_TARGET;
    public Color32 HIGHLIGHT_FISH_INVALID;
    public Color32 HIGHLIGHT_FISH_MATCH;

    public Color32 HIGHLIGHT_BUILD_INVALID;
    public Color32 HIGHLIGHT_BUILD_VALID;
    public Color32 HIGHLIGHT_BUILD_FLAG_START;
    public Color32 HIGHLIGHT_BUILD_FLAG_INVALID;
    public Color32 HIGHLIGHT_BUILD_FLAG_VALID;
    public Color32 HIGHLIGHT_BUILD_FLAG_COMPLETE;
    public Color32 HIGHLIGHT_BUILD_PATH_START;
    public Color32 HIGHLIGHT_BUILD_PATH_INVALID;
    public Color32 HIGHLIGHT_BUILD_PATH_VALID;
    public Color32 HIGHLIGHT_BUILD_PATH_COMPLETE;
    public Color32 HIGHLIGHT_BUILD_ENTRANCE_INVALID;
    public Color32 HIGHLIGHT_BUILD_ENTRANCE_VALID;

    public Color32 HIGHLIGHT_PRIORITY_CURRENT;
    public Color32 HIGHLIGHT_PRIORITY_CURRENT_EMPTY;
    public Color32 HIGHLIGHT_PRIORITY_ADD;
    public Color32 HIGHLIGHT_PRIORITY_ADD_EMPTY;
    public Color32 HIGHLIGHT_PRIORITY_REMOVE;
    public Color32 HIGHLIGHT_PRIORITY_INVALID;

    public Color32 HIGHLIGHT_TERRITORY_GAIN;
    public Color32 HIGHLIGHT_AVAILABLE_MILITARY_COORD;
    public Color32 HIGHLIGHT_MOUNTAIN_MINE;
    public Color32 HIGHLIGHT_SCULPT_VALID;
    public Color32 HIGHLIGHT_SCULPT_INVALID;
    public Color32 HIGHLIGHT_SELECT_TRACK;
    public Color32 HIGHLIGHT_TRACK_SELECTED;

    public Color32 HIGHLIGHT_FISH_ADD;
    public Color32 HIGHLIGHT_FISH_REMOVE;
    public Color32 HIGHLIGHT_GENERAL_INVALID;

    public Color32 HIGHLIGHT_PROXIMITY_BOOST;
    public Color32 HIGHLIGHT_PROXIMITY_BOOST_TARGET_ENTITY;
    public Color32 HIGHLIGHT_PLACE_VALID_WAYPOINT;
    public Color32 HIGHLIGHT_MILITARY_SOLO_OWNER;
    public Color32 HIGHLIGHT_MILITARY_JOINT_OWNER;
    public Color32 HIGHLIGHT_STRUCTURE_EXISTING;
    public Color32 HIGHLIGHT_MAP_EDITOR_NATURAL_RESOURCE_REMOVE_VALID;
    public Color32 HIGHLIGHT_MAP_EDITOR_NATURAL_RESOURCE_REMOVE_INVALID;
    public Color32 HIGHLIGHT_TILE_OCCUPIED_BY_TREE;

    [Header("Notifications")]
    public Color32 NOTIFICATION_DEFAULT_BASE;
    public Color32 NOTIFICATION_DEFAULT_ICON;

    public Color32 NOTIFICATION_RESEARCH_BASE;
    public Color32 NOTIFICATION_RESEARCH_ICON;

    public Color32 NOTIFICATION_MILITARY_BASE;
    public Color32 NOTIFICATION_MILITARY_ICON;

    [Header("Debug")]
    public Color32 DEBUG_COL;

    /// <summary>
    /// Draws a sea shade and a deep shade with the same seed, so both sit at the same fraction
    /// between their own endpoints. It then moves from the sea shade toward the deep one by depth:
    /// 0 gives the sea shade and 1 the deep shade. For example, a sea red of 10, a deep red of 0
    /// and a depth of 0.25 give 10 + (−10 × 0.25) = 7.5, which the byte cast truncates to 7. The
    /// endpoints are read through ResourceSingleton&lt;GameColours&gt;.Instance.
    /// </summary>
    public Color32 GetRandomWater(float depth, int seed, float fishAmount)
    {
        var seaCol = GetRandomColor(seed, ResourceSingleton<GameColours>.Instance.WATER_1, ResourceSingleton<GameColours>.Instance.WATER_2);
        var deepCol = GetRandomColor(seed, ResourceSingleton<GameColours>.Instance.DEEP_WATER_1, ResourceSingleton<GameColours>.Instance.DEEP_WATER_2);

        return new Color32(
            (byte)(seaCol.r + ((deepCol.r - seaCol.r) * depth)),
            (byte)(seaCol.g + ((deepCol.g - seaCol.g) * depth)),
            (byte)(seaCol.b + ((deepCol.b - seaCol.b) * depth)),
            255
        );
    }

    public Color32 GetRandomIce(int seed)
    {
        return GetRandomColor(seed, ResourceSingleton<GameColours>.Instance.ICE_1, ResourceSingleton<GameColours>.Instance.ICE_2);
    }

    public Color32 GetRandomWall(int seed)
    {
        return GetRandomColor(seed, ResourceSingleton<GameColours>.Instance.WALL_MINIMUM, ResourceSingleton<GameColours>.Instance.WALL_MAXIMUM);
    }

    /// <summary>
    /// Fir and cypress share the FLORA_3 range, cactus uses FLORA_8 and gum uses FLORA_2. These
    /// lookups need Awake to have filled floraColourDict.
    /// </summary>
    public Color32 GetRandomFirTree(int seed)
    {
        return GetRandomColor(seed, floraColourDict[ColourRangeID.FLORA_3].minCol, floraColourDict[ColourRangeID.FLORA_3].maxCol);
    }

    public Color32 GetRandomCypressTree(int seed)
    {
        return GetRandomColor(seed, floraColourDict[ColourRangeID.FLORA_3].minCol, floraColourDict[ColourRangeID.FLORA_3].maxCol);
    }

    public Color32 GetRandomOakTree(int seed)
    {
        return GetRandomColor(seed, ResourceSingleton<GameColours>.Instance.OAK_TREE_1, ResourceSingleton<GameColours>.Instance.OAK_TREE_2);
    }

    public Color32 GetRandomCactusTree(int seed)
    {
        return GetRandomColor(seed, floraColourDict[ColourRangeID.FLORA_8].minCol, floraColourDict[ColourRangeID.FLORA_8].maxCol);
    }

    public Color32 GetRandomBananaTree(int seed)
    {
        return GetRandomColor(seed, ResourceSingleton<GameColours>.Instance.BANANA_TREE_1, ResourceSingleton<GameColours>.Instance.BANANA_TREE_2);
    }

    public Color32 GetRandomCoconutTree(int seed)
    {
        return GetRandomColor(seed, ResourceSingleton<GameColours>.Instance.COCONUT_TREE_1, ResourceSingleton<GameColours>.Instance.COCONUT_TREE_2);
    }

    public Color32 GetRandomGumTree(int seed)
    {
        return GetRandomColor(seed, floraColourDict[ColourRangeID.FLORA_2].minCol, floraColourDict[ColourRangeID.FLORA_2].maxCol);
    }

    /// <summary>
    /// Seeded wrapper that passes the range's minCol as col1 and maxCol as col2, so a draw of 1
    /// gives minCol and a draw of 0 gives maxCol.
    /// </summary>
    public Color32 GetRandomColor(ColourRange colourRange, int seed)
    {
        return GetRandomColor(seed, colourRange.minCol, colourRange.maxCol);
    }

    /// <summary>
    /// Reseeds Unity's global Random with seed, so every later unseeded Random call continues from
    /// this seed. One value t in 0..1 scales all three channels, giving col2 + t × (col1 − col2).
    /// With col1 (10,105,25), col2 (0,100,20) and t of 0.5, the result is (5,102,22) after
    /// truncation. Alpha is always 255.
    /// </summary>
    public Color32 GetRandomColor(int seed, Color32 col1, Color32 col2)
    {
        Random.InitState(seed);
        // The channel differences are computed as int, so col1 may be lower than col2 in any
        // channel. Each result lies between the two bytes, so it fits the cast back to byte.
        float randR = Random.value;
        return new Color32(
            (byte)(col2.r + (randR * (col1.r - col2.r))),
            (byte)(col2.g + (randR * (col1.g - col2.g))),
            (byte)(col2.b + (randR * (col1.b - col2.b))),
            255
        );
    }

    /// <summary>
    /// Unseeded counterpart of the ColourRange overload, where minCol is again the end reached when
    /// t is 1.
    /// </summary>
    public Color32 GetRandomColor(ColourRange colourRange)
    {
        return GetRandomColor(colourRange.minCol, colourRange.maxCol);
    }

    /// <summary>
    /// Same blend as the seeded overload, but it draws from Random's current state. The result
    /// therefore depends on whatever last seeded it, such as a prior seeded GetRandomColor call.
    /// </summary>
    public Color32 GetRandomColor(Color32 col1, Color32 col2)
    {
        float randR = Random.value;
        return new Color32(
            (byte)(col2.r + (randR * (col1.r - col2.r))),
            (byte)(col2.g + (randR * (col1.g - col2.g))),
            (byte)(col2.b + (randR * (col1.b - col2.b))),
            255
        );
    }

    /// <summary>
    /// Reseeds Random with a value drawn from its own current state, in the range 0 to int.MaxValue
    /// − 1. It then fills red, green and blue with separate draws. The Color is converted to
    /// Color32 on return, which scales each 0..1 channel to 0..255.
    /// </summary>
    public Color32 GetRandomColor()
    {
        Random.InitState(Random.Range(0, int.MaxValue));
        float rand = Random.value;
        return new Color()
        {
            r = Random.value,
            g = Random.value,
            b = Random.value
        };
    }

    /// <summary>
    /// Any medal type other than GOLD, SILVER or BRONZE falls through the switch and gets
    /// MEDAL_NONE.
    /// </summary>
    public Color32 GetMedalColour(VictoryMedalType medalType)
    {
        switch (medalType)
        {
            case VictoryMedalType.GOLD:
                return MEDAL_GOLD;
            case VictoryMedalType.SILVER:
                return MEDAL_SILVER;
            case VictoryMedalType.BRONZE:
                return MEDAL_BRONZE;
        }

        return MEDAL_NONE;
    }
}
