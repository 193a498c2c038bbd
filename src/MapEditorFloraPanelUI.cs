/*
 * Builds and drives the map editor's flora painting panel. Activate sorts the codex's
 * map-editor-placeable floras into tree, rock and decorative lists, fills three pooled palettes
 * plus a colour range palette, and refreshes the scale and limit labels. Palette selections and
 * slider moves are pushed into the current InputGodPaintFloraState. That state's static type and
 * count events are subscribed only while the object is enabled, and they flow back to update
 * toggles, slider ranges and labels. The isExternalSet flag marks slider writes made by code, so
 * they are not sent back to the state.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapEditorFloraPanelUI : BaseMonoBehaviour
{
    // Assigned via prefab
    public Transform treeItemHolder;
    public Transform rockItemHolder;
    public Transform decorativeItemHolder;
    public ToggleGroup floraToggleGrp;
    public Transform envItemHolder;
    public ToggleGroup envToggleGrp;
    public Slider minScaleSld;
    public Slider maxScaleSld;
    public TextMeshProUGUI minScaleLbl;
    public TextMeshProUGUI maxScaleLbl;
    [Header("Limits")]
    public TextMeshProUGUI limitCurrentValueLbl;
    public TextMeshProUGUI limitTotalValueLbl;
    public GameObject limitBlockedGrp;

    /*
     * VARIABLES
     */
    // General
    bool isExternalSet;
    /// <summary>
    /// Flora type ids for each category are rebuilt by Activate; the item lists below hold the
    /// pooled palette entries drawn from them.
    /// </summary>
    List<FloraID> trees = new List<FloraID>();
    List<FloraID> rocks = new List<FloraID>();
    // Decoratives is the new name for what used to be [env].  Enviro now refers to terrain colours
    List<FloraID> decoratives = new List<FloraID>();
    List<MapEditorFloraPaletteItemUI> treeItems = new List<MapEditorFloraPaletteItemUI>();
    List<MapEditorFloraPaletteItemUI> rockItems = new List<MapEditorFloraPaletteItemUI>();
    List<MapEditorFloraPaletteItemUI> decorationItems = new List<MapEditorFloraPaletteItemUI>();
    
    // Scaling
    float minScale;
    float maxScale;

    // Colour range
    List<MapEditorColourRangePaletteItemUI> colourRangeItems = new List<MapEditorColourRangePaletteItemUI>();

    /*
     * METHODS
     */
    public void Activate()
    {
        // Clearing first keeps repeated Activate calls from duplicating entries.
        trees.Clear();
        rocks.Clear();
        decoratives.Clear();
        
        foreach (FloraInfo floraInfo in Game.instance.codex.GetFloras())
        {
            // Only map-editor-placeable floras are listed, and categories other than tree, rock
            // and decoration are skipped.
            if (floraInfo.isMapEditorPlaceable)
            {
                if (floraInfo.category == Flora.Category.Tree)
                {
                    trees.Add(floraInfo.typeId);
                }
                else if (floraInfo.category == Flora.Category.Rock)
                {
                    rocks.Add(floraInfo.typeId);
                }
                else if (floraInfo.category == Flora.Category.Decoration)
                {
                    decoratives.Add(floraInfo.typeId);
                }
            }
        }

        // Each Draw call reads the current input state as an InputGodPaintFloraState; if the state
        // is another type, the as-cast yields null and the access throws, so the panel must be
        // activated while that state is current.
        DrawTreeItems();
        DrawRockItems();
        DrawDecorativeItems();
        DrawEnvItems();
        
        RefreshScale();
        RefreshLimits();

        // If the object was inactive, enabling it runs OnEnable, which subscribes to the paint
        // state's events.
        base.gameObject.SetActive(true);
    }

    void OnEnable()
    {
        // Subscriptions last only while the object is enabled; OnDisable removes the same
        // handlers, so the static events keep no reference to a hidden panel.
        InputGodPaintFloraState.onFloraTypeChanged += InputGodPaintFloraState_onFloraTypeChanged;
        InputGodPaintFloraState.onFloraCountChanged += InputGodPaintFloraState_onFloraCountChanged;
    }

    void OnDisable()
    {
        InputGodPaintFloraState.onFloraTypeChanged -= InputGodPaintFloraState_onFloraTypeChanged;
        InputGodPaintFloraState.onFloraCountChanged -= InputGodPaintFloraState_onFloraCountChanged;
    }

    void InputGodPaintFloraState_onFloraCountChanged()
    {
        RefreshLimits();
    }

    #region Trees
    void ClearTreeItems()
    {
        // Each pooled item goes back to the pool before the list is emptied, so a redraw reuses
        // entries instead of stacking them.
        for (int i = treeItems.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(treeItems[i]);
        }
        
        treeItems.Clear();
    }
    
    void DrawTreeItems()
    {
        ClearTreeItems();
        // The state's current flora type decides which entry starts switched on.
        var floraTypeId = (InputManager.instance.currentInputState as InputGodPaintFloraState).currentFloraTypeId;
        
        for (var i = 0; i < trees.Count; ++i)
        {
            var tree = trees[i];

            var treeItem = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorFloraPaletteItemUI>();
            
            // All tree, rock and decorative entries share floraToggleGrp, so at most one flora
            // type is on across the three palettes. The group is set before Init, so the
            // preselected item switches the others off.
            treeItem.mainTgl.group = floraToggleGrp;
            treeItem.Init(tree, tree == floraTypeId);
            // The handler is attached after Init, so any OnToggle raised by setting the initial
            // isOn finds no handler and does not call ChangeFlora; Deactivate clears the handler
            // when the item returns to the pool.
            treeItem.onSelect += OnSelectTreeItem;
            treeItem.Activate(treeItemHolder, true);
            
            treeItems.Add(treeItem);
        }
    }
    
    void OnSelectTreeItem(MapEditorFloraPaletteItemUI itemUI)
    {
        (InputManager.instance.currentInputState as InputGodPaintFloraState).ChangeFlora(itemUI.floraTypeId);
    }
    #endregion
    
    #region Rocks
    void ClearRockItems()
    {
        for (int i = rockItems.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rockItems[i]);
        }
        
        rockItems.Clear();
    }
    
    void DrawRockItems()
    {
        ClearRockItems();
        var floraTypeId = (InputManager.instance.currentInputState as InputGodPaintFloraState).currentFloraTypeId;
        
        for (var i = 0; i < rocks.Count; ++i)
        {
            var rock = rocks[i];

            var rockItem = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorFloraPaletteItemUI>();
            
            rockItem.mainTgl.group = floraToggleGrp;
            rockItem.Init(rock, rock == floraTypeId);
            rockItem.onSelect += OnSelectRockItem;
            rockItem.Activate(rockItemHolder, true);
            
            rockItems.Add(rockItem);
        }
    }
    
    void OnSelectRockItem(MapEditorFloraPaletteItemUI itemUI)
    {
        (InputManager.instance.currentInputState as InputGodPaintFloraState).ChangeFlora(itemUI.floraTypeId);
    }
    #endregion
    
    #region Decoratives
    void ClearDecorativeItems()
    {
        for (int i = decorationItems.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(decorationItems[i]);
        }
        
        decorationItems.Clear();
    }
    
    void DrawDecorativeItems()
    {
        ClearDecorativeItems();
        var floraTypeId = (InputManager.instance.currentInputState as InputGodPaintFloraState).currentFloraTypeId;
        
        for (var i = 0; i < decoratives.Count; ++i)
        {
            var decorative = decoratives[i];

            var decorativeItem = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorFloraPaletteItemUI>();
            
            decorativeItem.mainTgl.group = floraToggleGrp;
            decorativeItem.Init(decorative, decorative == floraTypeId);
            decorativeItem.onSelect += OnSelectDecorativeItem;
            decorativeItem.Activate(decorativeItemHolder, true);
            
            decorationItems.Add(decorativeItem);
        }
    }
    
    void OnSelectDecorativeItem(MapEditorFloraPaletteItemUI itemUI)
    {
        (InputManager.instance.currentInputState as InputGodPaintFloraState).ChangeFlora(itemUI.floraTypeId);
    }
    #endregion

    #region EnvItems
    void ClearEnvItems()
    {
        // Unlike the flora palettes, colour range items are reset by type rather than one by one
        // from the list.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorColourRangePaletteItemUI>();
        colourRangeItems.Clear();
    }

    void DrawEnvItems()
    {
        ClearEnvItems();
        var colourRange = (InputManager.instance.currentInputState as InputGodPaintFloraState).currentColourRange1;

        Dictionary<ColourRangeID, ColourRange> colourDict = null;

        // Floras whose palette category is Rock use the rock colour set; every other category uses
        // the flora colour set.
        if ((InputManager.instance.currentInputState as InputGodPaintFloraState).currentFloraTypeId.ToInfo().colourPaletteCategory == Flora.ColourPaletteCategory.Rock)
        {
            colourDict = ResourceSingleton<GameColours>.Instance.rocksColourDict;
        }
        else
        {
            colourDict = ResourceSingleton<GameColours>.Instance.floraColourDict;
        }
        
        foreach (var colourKvp in colourDict)
        {
            var item = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorColourRangePaletteItemUI>();
            
            item.mainTgl.group = envToggleGrp;
            // An item starts on when its range compares equal to the state's current range; all
            // items join envToggleGrp, so at most one stays on.
            item.Init(colourKvp.Value, colourRange == colourKvp.Value);
            item.onSelect += OnSelectEnvItem;
            item.Activate(envItemHolder, true);
            
            colourRangeItems.Add(item);
        }
    }

    void OnSelectEnvItem(MapEditorColourRangePaletteItemUI itemUI)
    {
        (InputManager.instance.currentInputState as InputGodPaintFloraState).ChangeColourRange1(itemUI.colourRange.id);
    }
    #endregion

    void InputGodPaintFloraState_onFloraTypeChanged(FloraID floraTypeId)
    {
        // While the flag is set, OnMinSliderChanged and OnMaxSliderChanged return early, so slider
        // values set from the state are not written back to it.
        isExternalSet = true;
        
        // Tree item
        foreach (MapEditorFloraPaletteItemUI treeItem in treeItems)
        {
            // Only tree entries are searched here; the first match is switched on and the loop
            // stops.
            if (treeItem.floraTypeId == floraTypeId)
            {
                treeItem.mainTgl.isOn = true;
                
                break;
            }
        }
        
        // Scale
        minScaleSld.minValue = floraTypeId.ToInfo().minScale;
        // Both sliders span the new type's min to max scale, and the state's stored scales are
        // clamped into that span by the slider; for example, a stored min of 0.5 on a type ranging
        // from 0.8 to 1.5 shows as 0.8.
        minScaleSld.maxValue = floraTypeId.ToInfo().maxScale;
        minScaleSld.value = (InputManager.instance.currentInputState as InputGodPaintFloraState).minScale;
        maxScaleSld.minValue = floraTypeId.ToInfo().minScale;
        maxScaleSld.maxValue = floraTypeId.ToInfo().maxScale;
        maxScaleSld.value = (InputManager.instance.currentInputState as InputGodPaintFloraState).maxScale;
        isExternalSet = false;
        
        // Labels are refreshed once after both sliders are set, because the guarded callbacks
        // skipped RefreshScale.
        RefreshScale();
        
        // The colour palette is redrawn because the new type may switch between the rock and flora
        // colour sets.
        DrawEnvItems();
    }

    void RefreshScale()
    {
        // Values show with one decimal; for example, 0.84 becomes "0.8".
        minScaleLbl.text = minScaleSld.value.ToString("0.0");
        maxScaleLbl.text = maxScaleSld.value.ToString("0.0");
    }

    void RefreshLimits()
    {
        var floraCount = Game.instance.GetFloraCount();
        // The cap is 10000: a count of 10000 or more shows the blocked group, and 9999 hides it.
        var isMaxed = floraCount >= 10000;
        
        limitCurrentValueLbl.text = floraCount.ToString();
        limitTotalValueLbl.text = 10000.ToString();
        
        limitBlockedGrp.gameObject.SetActive(isMaxed);
    }

    /// <summary>
    /// Reflects an existing flora in the palettes. The entry for its type is switched on in
    /// whichever category list holds it, then the colour range containing its colour is switched
    /// on.
    /// </summary>
    public void SetToExistingFlora(Flora flora)
    {
        // Tree
        foreach (MapEditorFloraPaletteItemUI treeItemUI in treeItems)
        {
            if (treeItemUI.floraTypeId == flora.typeId)
            {
                treeItemUI.mainTgl.isOn = true;
                
                break;
            }
        }
        
        // Decorative
        foreach (MapEditorFloraPaletteItemUI decoItemUI in decorationItems)
        {
            if (decoItemUI.floraTypeId == flora.typeId)
            {
                decoItemUI.mainTgl.isOn = true;
                
                break;
            }
        }
        
        // Rock
        foreach (MapEditorFloraPaletteItemUI rockItemUI in rockItems)
        {
            if (rockItemUI.floraTypeId == flora.typeId)
            {
                rockItemUI.mainTgl.isOn = true;
                
                break;
            }
        }
        
        var col = flora.colour;
        var colourPaletteCategory = flora.typeId.ToInfo().colourPaletteCategory;
        Dictionary<ColourRangeID, ColourRange> colourDict = null;
        
        if (colourPaletteCategory == Flora.ColourPaletteCategory.Flora)
        {
            colourDict = ResourceSingleton<GameColours>.Instance.floraColourDict;
        }
        else if (colourPaletteCategory == Flora.ColourPaletteCategory.Rock)
        {
            colourDict = ResourceSingleton<GameColours>.Instance.rocksColourDict;
        }
        
        // Palette categories other than Flora and Rock leave colourDict null, so no colour range
        // is selected.
        if (colourDict == null)
        {
            return;
        }
        
        // SNOW is kept when no range contains the colour.
        var selectedColorRangeId = ColourRangeID.SNOW;
        
        // Find the colour range it falls into and then select that one in the palette
        foreach (var colourRangeKvp in colourDict)
        {
            // IsBetween is tried with the bounds in both orders, so a range matches whichever of
            // its colours is higher; the first match in enumeration order wins.
            if (col.IsBetween(colourRangeKvp.Value.maxCol, colourRangeKvp.Value.minCol))
            {
                selectedColorRangeId = colourRangeKvp.Key;
                break;                
            }
            else if (col.IsBetween(colourRangeKvp.Value.minCol, colourRangeKvp.Value.maxCol))
            {
                selectedColorRangeId = colourRangeKvp.Key;
                break;                
            }
        }
        
        UnityEngine.Debug.LogFormat("---- colourPaletteCategory: {1}, selectedColorRangeId: {0}", selectedColorRangeId, colourPaletteCategory);
        
        // Only items in the currently drawn colour palette can be switched on; if the chosen id is
        // not among them, nothing changes.
        foreach (MapEditorColourRangePaletteItemUI item in colourRangeItems)
        {
            if (item.colourRange.id == selectedColorRangeId)
            {
                item.mainTgl.isOn = true;
                
                break;
            }
        }
    }

    /*
     * EVENTS
     */
    public void OnMinSliderChanged(float value)
    {
        // This is skipped while the panel itself is writing slider values from the state.
        if (isExternalSet)
        {
            return;
        }
        
        // The value is stored locally, sent to the paint state as the new minimum, and shown in
        // the label.
        minScale = value;
        
        (InputManager.instance.currentInputState as InputGodPaintFloraState).ChangeMinScale(minScale);
        
        RefreshScale();
    }
    
    public void OnMaxSliderChanged(float value)
    {
        if (isExternalSet)
        {
            return;
        }
        
        // Works like OnMinSliderChanged, but for the upper scale bound.
        maxScale = value;
        (InputManager.instance.currentInputState as InputGodPaintFloraState).ChangeMaxScale(maxScale);
        
        RefreshScale();
    }
}
