/*
 * Holds one hold-entity-in-territory condition's entity type and target amount, both taken in
 * Init. Refresh runs after Init and on each building-created event while the row is active.
 * Deactivate removes that listener before the pooled row is reset.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameScenarioPanelObjectInTerritoryRowUI : AssetPoolItem
{
	public TextMeshProUGUI buildingNameLbl;

	public GameObject progressGrp;
	public TextMeshProUGUI progressLbl;
	public Image widthBar;
	public GameObject completeGrp;

	public int maxWidth;

	EntityInfo.Type entityType;
	int targetAmount;

	public void Init(ScenarioVictoryHoldEntityInTerritoryInfo holdEntityInTerritoryInfo)
	{
		entityType = holdEntityInTerritoryInfo.entityType;
		targetAmount = holdEntityInTerritoryInfo.amount;
		Refresh();
	}

	public override void Activate()
	{
		base.Activate();
		GameEventAggregator.Listen<Building>(this, "meBuildingCreated", Player_onBuildingConstructionCompleted);
	}

	public override void Deactivate()
	{
		GameEventAggregator.StopListening(this, "meBuildingCreated");
		base.Deactivate();
	}

	void Player_onBuildingConstructionCompleted(Building obj)
	{
		Refresh();
	}

	void Refresh()
	{
	}
}
