/*
 * Panel that lists the current scenario's verification errors as pooled rows and shows one of
 * three groups: unverified, passed or errors.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

public class MapEditorVerificationPanelUI : BaseMonoBehaviour
{
	//Declarations
	public TextMeshProUGUI mainLbl;
	public GameObject unverifiedGrp;
	public GameObject passedGrp;
	public GameObject errorsGrp;
	public TextMeshProUGUI errorsLbl;
	public Transform rowHolder;

	//Members
	private List<MapEditorVerificationPanelRowUI> rows = new List<MapEditorVerificationPanelRowUI>();

	//Methods
	public void Activate()
	{
		DrawRows();

		gameObject.SetActive(true);
	}

	public void Close()
	{
		ClearRows();

		gameObject.SetActive(false);
	}

	private void ClearRows()
	{
		// Resets every pooled row of this type, not only the ones held in rows.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorVerificationPanelRowUI>();
		rows.Clear();
	}

	private void DrawRows()
	{
		ClearRows();

		unverifiedGrp.SetActive(false);
		passedGrp.SetActive(false);
		errorsGrp.SetActive(false);

		// A null list means verification has not run yet, which is different from an empty list.
		if (Game.instance.editorCurrentScenarioGame.tempVerificationErrors == null)
		{
			unverifiedGrp.gameObject.SetActive(true);
			return;
		}

		//Passed
		if (Game.instance.editorCurrentScenarioGame.tempVerificationErrors.Count == 0)
		{
			passedGrp.gameObject.SetActive(true);
			return;
		}

		//Errors
		errorsGrp.gameObject.SetActive(true);
		int count = Game.instance.editorCurrentScenarioGame.tempVerificationErrors.Count;
		// One error uses the single-form text; two or more use the plural text with the count
		// filled in.
		if (count == 1)
			errorsLbl.text = LocalizationManager.GetTranslation("MapEditorVerificationErrors_Single");
		else
			errorsLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("MapEditorVerificationErrors_Plural"), count);

		foreach (ScenarioGameVerificationError error in Game.instance.editorCurrentScenarioGame.tempVerificationErrors)
		{
			MapEditorVerificationPanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorVerificationPanelRowUI>();
			row.Init(error);
			row.Activate(rowHolder);
			rows.Add(row);
		}
	}

	private void DoVerify()
	{
		// Verification runs first and updates the error list, then the rows are redrawn from it.
		Game.instance.VerifyScenarioEditorMap();
		DrawRows();
	}

	//Events
	public void ClickClose()
	{
		Close();
	}

	public void ClickVerify()
	{
		DoVerify();
	}
}
