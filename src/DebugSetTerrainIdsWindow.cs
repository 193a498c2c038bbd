/*
 * Debug dialog that reads four integer terrain ids from text fields and passes them to the
 * InputGodPaintTerrainState input state. ProcessOpen hides the error and, when given a Param,
 * fills the fields from its presets. OK or a released Return key runs RunSubmit, which closes the
 * window on success and otherwise shows TrySubmit's message.
 */
using TMPro;
using System.Collections;
using MiroRix.UI;
using UnityEngine;

public class DebugSetTerrainIdsWindow : ProjectRomeWindow
{
	public class Param : WindowParams
	{
		public int presetBaseId1;

		public int presetBaseId2;

		public int presetPaintId1;

		public int presetPaintId2;
	}

	public TMP_InputField base1Ipt;

	public TMP_InputField base2Ipt;

	public TMP_InputField paint1Ipt;

	public TMP_InputField paint2Ipt;

	public GameObject errorGrp;

	public TextMeshProUGUI errorLbl;

	/// <summary>
	/// Parses the fields in order (base 1, base 2, paint 1, paint 2) after trimming whitespace and
	/// stops at the first failure, so nothing is applied unless all four parse. For example, " 12 "
	/// parses as 12, but "1.5" in the first field returns "Invalid input - Base 1".
	/// </summary>
	private bool TrySubmit(out string resultStr)
	{
		resultStr = "";
		if (!int.TryParse(base1Ipt.text.Trim(), out var baseId1))
		{
			resultStr = "Invalid input - Base 1";
			return false;
		}
		if (!int.TryParse(base2Ipt.text.Trim(), out var baseId2))
		{
			resultStr = "Invalid input - Base 2";
			return false;
		}
		if (!int.TryParse(paint1Ipt.text.Trim(), out var paintId1))
		{
			resultStr = "Invalid input - Paint 1";
			return false;
		}
		if (!int.TryParse(paint2Ipt.text.Trim(), out var paintId2))
		{
			resultStr = "Invalid input - Paint 2";
			return false;
		}
		// If the current input state is not the paint-terrain state, this returns false with
		// resultStr still empty, so RunSubmit opens the error group with a blank label.
		if (InputManager.instance.currentInputState is InputGodPaintTerrainState)
		{
			(InputManager.instance.currentInputState as InputGodPaintTerrainState).SetDebugTerrainIds(baseId1, baseId2, paintId1, paintId2);
			return true;
		}
		return false;
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		errorGrp.SetActive(value: false);
		// Without a Param, the fields keep whatever text they already held.
		if (parameters is Param)
		{
			Param param = parameters as Param;
			base1Ipt.text = param.presetBaseId1.ToString();
			base2Ipt.text = param.presetBaseId2.ToString();
			paint1Ipt.text = param.presetPaintId1.ToString();
			paint2Ipt.text = param.presetPaintId2.ToString();
		}
		return base.ProcessOpen(parameters);
	}

	private void CustomClose()
	{
		CloseSelf();
	}

	protected override void Update()
	{
		base.Update();
		// The key is polled every frame while the window updates, so releasing Return submits just
		// like ClickOK.
		if (Input.GetKeyUp(KeyCode.Return))
		{
			RunSubmit();
		}
	}

	private void RunSubmit()
	{
		if (TrySubmit(out var resultStr))
		{
			CustomClose();
		}
		else
		{
			errorGrp.gameObject.SetActive(value: true);
			errorLbl.text = resultStr;
		}
	}

	public void ClickOK()
	{
		RunSubmit();
	}

	public void ClickSkip()
	{
		CustomClose();
	}

	public void ClickClose()
	{
		CustomClose();
	}
}
