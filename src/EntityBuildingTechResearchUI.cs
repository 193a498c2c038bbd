/*
 * Shows a building's tech research section: either a start view with the selected tech's details,
 * requirements, costs and start button, or a progress subpanel for the active project. Init draws
 * the subpanel, refreshes the selection and opens. A tech chosen elsewhere arrives through
 * SelectTech. ClickStartResearch records a start command and clears the selection. Close returns
 * pooled rows to the pool and closes the subpanel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingTechResearchUI : EntitySubInfoUI
{
	public void Init(Building building)
	{
		this.building = building;
		this.Draw();
		this.RefreshSelection();
		this.Open();
	}

	private void RefreshSelection()
	{
		// Selection details are updated only while no project is active; otherwise this method
		// changes nothing.
		if (this.building.techResearchData.GetActiveResearchProject() == null)
		{
			if (this.selectedTechInfo == null)
			{
				this.descriptionLbl.text = "";
				this.startResearchBtn.gameObject.SetActive(false);
				this.infoGrp.SetActive(false);
				this.energyCostGrp.SetActive(false);
				this.requirementsGrp.SetActive(false);
				this.costsUI.gameObject.SetActive(false);
				return;
			}
			this.infoGrp.SetActive(true);
			this.titleLbl.text = this.selectedTechInfo.GetName();
			this.descriptionLbl.text = this.selectedTechInfo.GetDescription().ParseGameText();
			this.startResearchBtn.gameObject.SetActive(true);
			// Start is clickable only when the owner meets every requirement of the selected tech.
			this.startResearchBtn.interactable = Requirement.CheckRequirements(this.building.ownerData.owner, this.selectedTechInfo.requirements);
			this.costsUI.gameObject.SetActive(true);
			this.costsUI.Init(this.selectedTechInfo);
			// Rows are rebuilt only when there are requirements; with none, the group is hidden
			// and any old rows stay pooled in the list until the next draw or Close.
			if (this.selectedTechInfo.requirements.Count > 0)
			{
				this.requirementsGrp.SetActive(true);
				this.DrawRequirementRows(this.selectedTechInfo.requirements);
				return;
			}
			this.requirementsGrp.SetActive(false);
		}
	}

	private void ClearRequirementRows()
	{
		int index = this.requirementRows.Count;
		// Rows are returned to the pool from last to first before the list is emptied.
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<ConstructionInfoPanelRequirementsRowUI>(this.requirementRows[index]);
		}
		this.requirementRows.Clear();
	}

	private void DrawRequirementRows(List<Requirement> requirements)
	{
		this.ClearRequirementRows();
		for (int i = 0; i < requirements.Count; i++)
		{
			// Each requirement gets a pooled row, which is initialised and placed under the row
			// holder.
			ConstructionInfoPanelRequirementsRowUI constructionInfoPanelRequirementsRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionInfoPanelRequirementsRowUI>();
			constructionInfoPanelRequirementsRowUI.Init(requirements[i]);
			constructionInfoPanelRequirementsRowUI.Activate(this.requirementsRowHolder, true);
			this.requirementRows.Add(constructionInfoPanelRequirementsRowUI);
		}
	}

	private void ClearRows()
	{
		int index = this.rows.Count;
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<EntityBuildingGenericItemProgressRowUI>(this.rows[index]);
		}
		this.rows.Clear();
	}

	private void Draw()
	{
		this.ClearRows();
		BuildingTechResearchProject activeResearchProject = this.building.techResearchData.GetActiveResearchProject();
		// The whole panel is hidden when there is no active project; Open, which Init calls
		// next, shows it again, so the start group in Refresh can be used to pick a tech.
		base.gameObject.SetActive(activeResearchProject != null);
		if (activeResearchProject != null)
		{
			// The subpanel is initialised whenever a project is active; its own guard prevents it
			// from subscribing twice.
			this.progressGrp.Init(this.building, activeResearchProject);
		}
	}

	public override void Refresh()
	{
		if (this.building.techResearchData.GetActiveResearchProject() != null)
		{
			this.startGrp.SetActive(false);
			this.progressGrp.gameObject.SetActive(true);
			this.progressGrp.Refresh();
			// Rows are refreshed only while a project is active; the start view leaves them
			// untouched.
			for (int i = 0; i < this.rows.Count; i++)
			{
				this.rows[i].Refresh();
			}
			return;
		}
		this.startGrp.SetActive(true);
		this.progressGrp.gameObject.SetActive(false);
	}

	public override void Close()
	{
		this.ClearRows();
		this.ClearRequirementRows();
		// Closing the subpanel removes its event subscriptions before this panel drops the
		// building.
		this.progressGrp.Close();
		base.Close();
		this.building = null;
		this.selectedTechInfo = null;
	}

	public void SelectTech(TechInfo selectedTech)
	{
		this.selectedTechInfo = selectedTech;
		this.RefreshSelection();
	}

	public void ChangeSelection()
	{
		this.RefreshSelection();
	}

	public void ClickStartResearch()
	{
		if (this.selectedTechInfo == null)
		{
			return;
		}
		// The command is recorded under Player.me, not the building's owner. The selection is
		// cleared without RefreshSelection, so the shown details stay until the next refresh.
		Game.instance.RecordUserCommand(new StartTechResearchUserCommand(this.building, this.selectedTechInfo.typeId), Player.me);
		this.selectedTechInfo = null;
	}

	public void ClickSelectTechResearch()
	{
		GameUI.instance.OpenTechResearchOverviewPanel(this.building);
	}

	[Header("Start")]
	public GameObject startGrp;

	public GameObject infoGrp;

	public TextMeshProUGUI titleLbl;

	public TextMeshProUGUI descriptionLbl;

	public GameObject energyCostGrp;

	public TextMeshProUGUI energyCostLbl;

	public TechResearchCostsInfoUI costsUI;

	public Button startResearchBtn;

	public GameObject requirementsGrp;

	public Transform requirementsRowHolder;

	private List<ConstructionInfoPanelRequirementsRowUI> requirementRows = new List<ConstructionInfoPanelRequirementsRowUI>();

	[Header("Researching")]
	public EntityBuildingTechResearchSubPanelProgressUI progressGrp;

	[Header("UI")]
	public float barWidth = 290f;

	private List<EntityBuildingGenericItemProgressRowUI> rows = new List<EntityBuildingGenericItemProgressRowUI>();

	private Building building;

	private TechInfo selectedTechInfo;
}
