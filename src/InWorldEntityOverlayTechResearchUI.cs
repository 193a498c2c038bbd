/*
 * Shows a building's tech research progress as fill images and a percentage label, refreshed every
 * half second after Activate. Hovering names the tech with its completion percentage, and clicking
 * opens the building's tech section. Init reads the project's tech id for the icon, so the project
 * must not be null. Deactivate clears both references.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class InWorldEntityOverlayTechResearchUI : InWorldEntityOverlayBaseUI {
	public Image fillImg;
	public Image fillInsideImg;
	public Image fillNegImg;
	public Image iconImg;
	public TextMeshProUGUI progressLbl;

	private Building building;
	private BuildingTechResearchProject techResearchProject;

	public void Init(Entity entity, BuildingTechResearchProject techResearchProject, int priority) {
		this.building = entity as Building;
		this.techResearchProject = techResearchProject;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(techResearchProject.techId);

		base.Init(entity, priority);
	}

	public override void Activate() {
		base.Activate();

		StartRefresh(GameUI.RefreshType.HALF_SECOND);
	}

	public override void Deactivate() {
		this.building = null;
		this.techResearchProject = null;
		base.Deactivate();
	}

	public override void Refresh() {
		// fillNegImg covers the remainder. At a progress of 0.375 the fills are 0.375 and 0.625,
		// and the label floors 37.5 to "37%".
		float progress = techResearchProject.GetProgress();
		fillImg.fillAmount = fillInsideImg.fillAmount = progress;
		fillNegImg.fillAmount = 1f - progress;
		progressLbl.text = Mathf.FloorToInt(progress * 100f).ToString() + "%";
	}

	public override void OnPointerEnter(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}

		// The tooltip rounds instead of flooring, so at 0.375 it gives 38 while the label reads
		// 37%.
		GameUI.instance.uiTooltip2UI.Activate(
			this,
			techResearchProject.techId.ToName().ToTechResearch(),
			"PercentComplete".Loc().FormatString(Mathf.RoundToInt(techResearchProject.GetProgress() * 100f))
		);
		base.OnPointerEnter(eventData);
	}

	public override void OnPointerDown(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}
		if (!ValidatePointerClick(eventData)) {
			return;
		}

		GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_TECH);
		base.OnPointerDown(eventData);
	}
}
