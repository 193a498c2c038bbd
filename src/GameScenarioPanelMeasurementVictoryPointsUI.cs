/*
 * Puts a victory-points measurement condition's description in titleLbl and activates the panel.
 * The victory-points-changed listener is added in OnEnable and removed in OnDisable, so Refresh is
 * called only while the object is enabled.
 */
using UnityEngine;
using TMPro;

public class GameScenarioPanelMeasurementVictoryPointsUI : BaseMonoBehaviour
{
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI amountTxt;

	public void Init(ScenarioVictoryMeasurementVictoryPointsInfo scenarioVictoryMeasurementVictoryPointsInfo)
	{
		titleLbl.text = scenarioVictoryMeasurementVictoryPointsInfo.GetDescription();
		gameObject.SetActive(true);
		Refresh();
	}

	void OnEnable()
	{
		GameEventAggregator.Listen(this, "meVictoryPointsChanged", VictoryPointsData_onCashChanged);
	}

	void OnDisable()
	{
		GameEventAggregator.StopListening(this, "meVictoryPointsChanged");
	}

	void VictoryPointsData_onCashChanged()
	{
		Refresh();
	}

	void Refresh()
	{
	}
}
