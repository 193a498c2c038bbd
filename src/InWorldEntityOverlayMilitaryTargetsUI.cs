/*
 * Overlay that shows a building's attack progress bars and the number of buildings in its range.
 * The background behind that number is tinted while the building is attacking. Init caches the
 * Building and calls Refresh at once, and Activate starts the quick refresh cycle. Hovering
 * formats the same count into a localized tooltip, and clicking opens the military section.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using UnityEngine;
using TMPro;

public class InWorldEntityOverlayMilitaryTargetsUI : InWorldEntityOverlayBaseUI
{
	public Image fillImg;

	public Image fillInsideImg;

	public Image fillNegImg;

	public Image backgroundImg;

	public Image targetNumberBackgroundImg;

	public TextMeshProUGUI amountLbl;

	[Header("Relationship")]
	public Image relationshipPeaceImg;

	public Image relationshipWarImg;

	public override void Init(Entity entity, int priority)
	{
		this.building = (entity as Building);
		base.Init(entity, priority);
		// Runs after base.Init so the bars and count are filled straight away. The building must
		// already be set, because Refresh reads it.
		this.Refresh();
	}

	public override void Activate()
	{
		base.Activate();
		this.StartRefresh(GameUI.RefreshType.QUICK);
	}

	public override void Deactivate()
	{
		this.building = null;
		base.Deactivate();
	}

	public override void Refresh()
	{
		float attackProgress = this.building.militaryData.GetAttackProgress();
		this.fillImg.fillAmount = (this.fillInsideImg.fillAmount = attackProgress);
		this.fillNegImg.fillAmount = 1f - attackProgress;
		// Shows the size of allBuildingsInRange, so 3 buildings in range show as "3".
		this.amountLbl.text = this.building.militaryData.allBuildingsInRange.Count.ToString();
		// The early return keeps the EMPTY_SUPPLY colour while attacking. Otherwise the background
		// is set back to white, which also resets it after an attack ends.
		if (this.building.militaryData.IsAttacking())
		{
			this.targetNumberBackgroundImg.color = ResourceSingleton<GameColours>.Instance.EMPTY_SUPPLY;
			return;
		}
		this.targetNumberBackgroundImg.color = Color.white;
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		GameUI.instance.uiTooltip2UI.Activate(this, ReusableData.FormatString<int>(LocalizationManager.GetTranslation("MilitaryTargetsTooltip", true, 0, true, false, null, null), this.building.militaryData.allBuildingsInRange.Count), "");
		base.OnPointerEnter(eventData);
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		if (!base.ValidatePointerClick(eventData))
		{
			return;
		}
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_MILITARY);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
