/*
 * Shows progress toward building a target number of one building type and keeps that progress
 * current. Init copies the type and target from the condition and draws once. While the row is
 * active, the building-created, construction-complete, destroyed and deconstruction-started events
 * each trigger a full recount. Deactivate drops those four listeners before the pooled row is
 * reset, so a recycled row does not react on behalf of its old condition.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class GameScenarioPanelConstructBuildingsRowUI : AssetPoolItem
{
	public TextMeshProUGUI buildingNameLbl;

	public GameObject progressGrp;
	public TextMeshProUGUI progressLbl;
	public Image widthBar;
	public GameObject completeGrp;

	public int maxWidth;

	BuildingID buildingTypeId;
	int targetAmount;

	public void Init(ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo)
	{
		buildingTypeId = constructBuildingsInfo.buildingTypeId;
		targetAmount = constructBuildingsInfo.amount;
		Refresh();
	}

	public override void Activate()
	{
		base.Activate();

		GameEventAggregator.Listen<Building>(this, "meBuildingCreated", Player_onBuildingConstructionCompleted);
		GameEventAggregator.Listen<Building>(this, "meBuildingConstructionComplete", Player_onBuildingConstructionCompleted);
		GameEventAggregator.Listen<Building>(this, "meBuildingDestroyed", Player_onBuildingDestroyed);
		GameEventAggregator.Listen<Building>(this, "meBuildingDeconstructionStarted", Player_onBuildingDeconstructionStarted);
	}

	public override void Deactivate()
	{
		GameEventAggregator.StopListening(this, "meBuildingCreated");
		GameEventAggregator.StopListening(this, "meBuildingConstructionComplete");
		GameEventAggregator.StopListening(this, "meBuildingDestroyed");
		GameEventAggregator.StopListening(this, "meBuildingDeconstructionStarted");
		base.Deactivate();
	}

	void Player_onBuildingConstructionCompleted(Building obj)
	{
		Refresh();
	}

	void Player_onBuildingDestroyed(Building obj)
	{
		Refresh();
	}

	void Player_onBuildingDeconstructionStarted(Building obj)
	{
		Refresh();
	}

	public void Refresh()
	{
		// The plural name is used only when more than one building is required, so a target of 1
		// gets the singular name.
		buildingNameLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("VictoryCondition_Construction"),
			targetAmount,
			targetAmount > 1 ? Lexicon.GetPluralName(buildingTypeId) : Lexicon.GetName(buildingTypeId));

		int constructMount = 0;
		if (Player.me.buildingsDict.TryGetValue(buildingTypeId, out var buildings))
		{
			foreach (var building in buildings)
			{
				// Only finished buildings count: one still being built, being torn down or
				// destroyed is skipped, so starting deconstruction lowers the count on that event.
				if (!building.IsUnderConstruction() && !building.IsUnderDeconstruction() && !building.isDestroyed)
				{
					constructMount += 1;
				}
			}
		}

		// A target of 0 or less counts as complete at once, so the division below never runs with
		// a zero divisor.
		bool isComplete = constructMount >= targetAmount;

		progressGrp.SetActive(!isComplete);
		completeGrp.SetActive(isComplete);

		progressLbl.text = ReusableData.FormatString("{0}/{1}", constructMount, targetAmount);
		if (!isComplete)
		{
			// The bar's right edge is pulled left by the unfilled share: with maxWidth 200 and 3
			// of 4 built, offsetMax.x is -200 + 150 = -50.
			float filledRatio = constructMount / (float)targetAmount;
			Vector2 offsetMax = widthBar.rectTransform.offsetMax;
			offsetMax.x = - maxWidth + maxWidth * filledRatio;
			widthBar.rectTransform.offsetMax = offsetMax;
		}
	}
}
