/*
 * Puts a cash-money measurement condition's description in titleLbl and activates the panel. The
 * cash-money-changed listener is added in OnEnable and removed in OnDisable, so Refresh is called
 * only while the object is enabled.
 */
using UnityEngine;
using TMPro;

public class GameScenarioPanelMeasurementCashMoneyUI : BaseMonoBehaviour
{
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI cashMoneyTxt;

	public void Init(ScenarioVictoryMeasurementCashMoneyInfo scenarioVictoryMeasurementCashMoneyInfo)
	{
		titleLbl.text = scenarioVictoryMeasurementCashMoneyInfo.GetDescription();
		gameObject.SetActive(true);
		Refresh();
	}

	void OnEnable()
	{
		GameEventAggregator.Listen(this, "meCashMoneyChanged", CashMoneyData_onCashChanged);
	}

	void OnDisable()
	{
		GameEventAggregator.StopListening(this, "meCashMoneyChanged");
	}

	void CashMoneyData_onCashChanged()
	{
		Refresh();
	}

	void Refresh()
	{
	}
}
