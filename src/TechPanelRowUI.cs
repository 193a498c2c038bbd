/*
 * Draws one tech as a row: a name, a description listing the buildings that research it and the
 * item costs, a progress bar with a percentage or "RESEARCHED" label, and a quick-research button
 * shown only while dev tools are on. Init stores the tech and runs CustomRefresh, which sets the
 * bar, updates the button and then calls Refresh for the text. A subscription to
 * DevTools.onToggled keeps the button in step when dev tools are switched.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechPanelRowUI : AssetPoolItem {

	#region Public Variables
	public RawImage widthBar;
	public Text titleLbl;
	public Text descriptionLbl;
	public Text percentageLbl;
	public Button quickResearchBtn;
	#endregion

	/// <summary>
	/// Bar width at 100% progress; the filled width is this times a 0..1 progress value.
	/// </summary>
	private float barWidth = 290f;
	private TechInfo techInfo;
    private int quantity;

    /// <summary>
    /// One call fills every label, because CustomRefresh ends by calling Refresh.
    /// </summary>
    public void Init(TechInfo techInfo) {
		this.techInfo = techInfo;
		CustomRefresh();
	}

	/// <summary>
	/// Clears the tech reference before the row goes back to the pool.
	/// </summary>
	public override void Deactivate() {
		techInfo = null;
		base.Deactivate();
	}

    #region Dev Tools
    void OnEnable() {
        DevTools.onToggled += DevTools_onToggled;
    }
    void OnDisable() {
        DevTools.onToggled -= DevTools_onToggled;
    }
    void DevTools_onToggled(bool isOn) {
        RefreshDebugButton();
    }

    #endregion

    /// <summary>
    /// Builds comma-separated lists from the tech's research buildings and its ITEM-type costs;
    /// costs of other types are left out. Two item costs of 5 and 2 give "5x A, 2x B".
    /// </summary>
    public void Refresh() {
		titleLbl.text = techInfo.GetName();
        string techResearchLoc = "";
        for(int j = 0; j < techInfo.zzz_researchBuildings.Count; j++) {
            BuildingID b = techInfo.zzz_researchBuildings[j];
            if(techResearchLoc.Length > 0) {
                techResearchLoc += ", ";
            }
            techResearchLoc += b.ToName();
        }
        string itemsNeeded = "";
        for(int i = 0; i < techInfo.costs.Count; i++) {
            Cost cost = techInfo.costs[i];
            if(cost.type == Cost.Type.ITEM) {
                if(itemsNeeded.Length > 0) {
                    itemsNeeded += ", ";
                }
                itemsNeeded += cost.quantity + "x " + cost.itemTypeId.ToName();
            }
        }
        descriptionLbl.text = "<b>Research at [" + techResearchLoc + "]</b>\n" + techInfo.GetDescription() + "\n\nItems needed: " + itemsNeeded;
    }

    /// <summary>
    /// A researched tech fills the bar; a tech being researched uses the active project's progress,
    /// so 0.456 gives "45%" and a width of 290 × 0.456 = 132.24; otherwise the width is 0.
    /// </summary>
    public void CustomRefresh() {
		float n = 0f;
        if(Player.me.HasResearchedTech(techInfo.typeId)) {
            n = 1f;
            widthBar.color = ResourceSingleton<GameColours>.Instance.UI_FULL_CAPACITY;
            percentageLbl.text = "RESEARCHED";
        }
        else if(Player.me.IsResearchingTech(techInfo.typeId)) {
            n = Player.me.GetResearchingBuildingForTech(techInfo.typeId).techResearchData.GetActiveResearchProject().GetProgress();
            percentageLbl.text = Mathf.FloorToInt(n * 100f).ToString() + "%";
        }
        Vector2 sizeDelta = widthBar.rectTransform.sizeDelta;
		sizeDelta.x = barWidth * n;
		widthBar.rectTransform.sizeDelta = sizeDelta;

        RefreshDebugButton();

        Refresh();
    }

    /// <summary>
    /// The button shows only when dev tools are on and the tech is not yet researched.
    /// </summary>
    private void RefreshDebugButton() {
        quickResearchBtn.gameObject.SetActive(ResourceSingleton<DevTools>.Instance.isOn && !Player.me.HasResearchedTech(techInfo.typeId));
    }

    public void DoQuickResearch()
    {
    }
}
