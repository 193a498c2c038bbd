/// <summary>
/// Victory measures: CashMoney is 0, VictoryPoints is 1 and _NONE is 255.
/// </summary>
public enum ScenarioVictoryMeasurementId
{
	CashMoney,
	VictoryPoints,
	_NONE = 255
}
