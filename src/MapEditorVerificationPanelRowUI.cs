/*
 * Pooled row showing one scenario verification error by name; ClickGoTo calls GoToLocation on the
 * stored error.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class MapEditorVerificationPanelRowUI : AssetPoolItem
{
	//Declarations
	public TextMeshProUGUI titleLbl;

	//Members
	private ScenarioGameVerificationError verificationError;

	//Methods
	public void Init(ScenarioGameVerificationError verificationError)
	{
		this.verificationError = verificationError;
		titleLbl.text = verificationError.GetName();
	}

	//Events
	public void ClickGoTo()
	{
		verificationError.GoToLocation();
	}

	//Toggle
	public void ToggleExpand(bool isOn)
	{
	}
}
