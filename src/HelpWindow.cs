/*
 * Shows a help window with one pooled toggle row per Category on one side and pooled header, text
 * and image rows for the chosen category on the other. Opening draws the category rows and
 * switches on GettingStarted. A row's onToggle event or ClickCategory leads to RefreshContent,
 * which clears the old content rows and rebuilds them from contentDict and localization keys.
 * Closing returns every pooled row, and right-click or the close button opens whichever menu
 * window fits the current mode.
 */
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class HelpWindow : ProjectRomeWindow {
    
    /// <summary>
    /// The integer value of each entry is part of every localization key, e.g. Research (4) reads
    /// "Help_4_Title", so reordering entries changes which texts appear.
    /// </summary>
    public enum Category {
        GettingStarted,
        RoadsAndPaths,
        UnderstandingEnergy,
        TerritoryAndMap,
        Research
    }

    public ToggleGroup categoryToggleGrp;
    public Transform categoryHolderTfm;
    public TextMeshProUGUI titleLbl;
    public Transform contentHolderTfm;

    /// <summary>
    /// Lists the content entries to show for each category, in order. Values below 100 are text
    /// indices and values of 100 or more are image numbers; a category missing here shows only its
    /// title.
    /// </summary>
    private Dictionary<Category, List<int>> contentDict = new() {
        { Category.GettingStarted, new List<int> {
            0, 1, 2
        }},
        { Category.RoadsAndPaths, new List<int> {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 101
        }},
    };

    /// <summary>
    /// Maps each category to the row drawn for it, so ProcessOpen can switch on a row by category.
    /// </summary>
    private Dictionary<Category, HelpWindowCategoryRowUI> categoryRowDicts = new();
    
    // PROCESSES ///////////////////////////////////////////////////////////////////////////////////
    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        DrawCategories();
        // This lookup only works after DrawCategories has filled categoryRowDicts; called earlier,
        // the dictionary is empty and the indexer throws KeyNotFoundException.
        categoryRowDicts[Category.GettingStarted].mainTgl.isOn = true;
        return base.ProcessOpen(parameters);
    }
    
    protected override IEnumerator ProcessClose() {
        ClearCategories();
        ClearContent();
        
        return base.ProcessClose();
    }
    
    // DRAW ////////////////////////////////////////////////////////////////////////////////////////
    private void ClearCategories() {
        // Once the rows are back in the pool, the dictionary is emptied so it no longer points at
        // released rows.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<HelpWindowCategoryRowUI>();
        categoryRowDicts.Clear();
    }
    
    private void DrawCategories() {
        // Clearing first keeps a redraw from adding a second set of rows beside the first.
        ClearCategories();
        
        // Adds one row per enum value, in declaration order.
        foreach (Category category in EnumUtil.GetValues<Category>()) {
            var categoryRow = ResourceSingleton<AssetPoolManager>.Instance.Get<HelpWindowCategoryRowUI>();
            categoryRow.Init(category, categoryToggleGrp);
            // The handler is added on every draw, and the row's Deactivate removes it again, so a
            // reused row does not call RefreshContent twice.
            categoryRow.onToggle += RowUIOnonToggle;
            
            categoryRow.mainLbl.text = LocalizationManager.GetTranslation("Help_" + (int)category + "_Title");
            categoryRow.Activate(categoryHolderTfm);
            
            categoryRowDicts[category] = categoryRow;
        }
    }
    
    private void RowUIOnonToggle(Category category) {
        RefreshContent(category);
    }
    
    private void ClearContent() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<HelpWindowContentsImageRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<HelpWindowContentsHeaderRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<HelpWindowContentsTextRowUI>();
    }
    
    private void RefreshContent(Category category) {
        // Clearing first makes a category switch replace the previous rows instead of adding to
        // them.
        ClearContent();

        titleLbl.text = LocalizationManager.GetTranslation("Help_" + (int)category + "_Title");
        // Categories with no entries, such as UnderstandingEnergy, stop here with only the title
        // set.
        if (!contentDict.TryGetValue(category, out List<int> contentIdxs)) {
            return;
        }
        foreach (int contentIdx in contentIdxs) {
            // Example: for RoadsAndPaths (1) and index 3, the code looks up "Help_1_Header3" and
            // adds a header row only if that text is non-empty, then always adds a text row from
            // "Help_1_Content3".
            if (contentIdx < 100) {
                string headerText = LocalizationManager.GetTranslation("Help_" + (int)category + "_Header" + contentIdx);
                if (!string.IsNullOrEmpty(headerText)) {
                    var headerContent = ResourceSingleton<AssetPoolManager>.Instance.Get<HelpWindowContentsHeaderRowUI>();
                    headerContent.contentLbl.text = headerText;
                    headerContent.Activate(contentHolderTfm);
                }

                var textContent = ResourceSingleton<AssetPoolManager>.Instance.Get<HelpWindowContentsTextRowUI>();
                textContent.contentLbl.text = LocalizationManager.GetTranslation("Help_" + (int)category + "_Content" + contentIdx);
                textContent.Activate(contentHolderTfm);
            } else {
                // Index 101 loads the texture at Resources path "UI/Help/help_101", and the
                // LayoutElement minimums are set to its pixel size so the layout reserves room for
                // the full image.
                var imageRow = ResourceSingleton<AssetPoolManager>.Instance.Get<HelpWindowContentsImageRowUI>();
                Texture2D img = Resources.Load<Texture2D>("UI/Help/help_" + contentIdx); 
                imageRow.contentImg.texture = img;
                imageRow.contentImg.GetComponent<LayoutElement>().minWidth = img.width;
                imageRow.contentImg.GetComponent<LayoutElement>().minHeight = img.height;
                imageRow.Activate(contentHolderTfm);
            }
        }
    }

    // STUFF ////////////////////////////////////////////////////////////////////////////////////////
    private void DoClose() {
        // The checks run in order: in-game first, then the scenario editor, otherwise the main
        // menu.
        if (CoreManager.instance.IsInGame()) {
            WindowManager.instance.OpenWindow<GameMenuWindow>();
        } else if (CoreManager.instance.IsInScenarioEditor()) {
            WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
        } else {
            WindowManager.instance.OpenWindow<MainMenuWindow>();
        }
    }
    
    // INPUT ////////////////////////////////////////////////////////////////////////////////////////
    protected override void OnRightClick() {
        DoClose();
    }

    public void ClickClose() {
        DoClose();
    }

    public void ClickCategory(Category category) {
        RefreshContent(category);
    }
}
