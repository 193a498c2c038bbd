/*
 * A modal prompt shows either Yes/No or a single OK button, each bound to a callback passed to
 * Init. Escape or N answers no, and Enter or Y answers yes. Every answer closes the panel, which
 * clears the callbacks, before the saved one runs.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlertPanelUI : CorePanelUI
{
	public enum Type
	{
		CONFIRM_DELETE
	}

	public TextMeshProUGUI titleLbl;
	public Image bodyImg;
	public TextMeshProUGUI bodyLbl;
	public Button yesBtn;
	public Button noBtn;
	public Button okBtn;

	Action yesFunc;
	Action noFunc;
	Action okFunc;

	public void Init(string message, Action yesFunc, Action noFunc)
	{
		bodyLbl.text = message;
		this.yesFunc = yesFunc;
		this.noFunc = noFunc;
		yesBtn.gameObject.SetActive(true);
		noBtn.gameObject.SetActive(true);
		okBtn.gameObject.SetActive(false);
		gameObject.SetActive(true);
	}

	public void Init(string message, Action okFunc)
	{
		bodyLbl.text = message;
		this.okFunc = okFunc;
		yesBtn.gameObject.SetActive(false);
		noBtn.gameObject.SetActive(false);
		okBtn.gameObject.SetActive(true);
		gameObject.SetActive(true);
	}

	public override void UnInitGame()
	{
		base.UnInitGame();
		yesFunc = null;
		noFunc = null;
		okFunc = null;
		gameObject.SetActive(false);
	}

	public override void Close()
	{
		base.Close();
		yesFunc = null;
		noFunc = null;
		okFunc = null;
	}

	void Update()
	{
		// Checked every frame while the panel is active, so the keys work without a button having
		// focus.
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.N))
		{
			ClickNo();
		}
		else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Y))
		{
			ClickYes();
		}
	}

	public void ClickYes()
	{
		// Copied before Close nulls the field, so the callback can open a new alert without it
		// being wiped.
		var func = yesFunc;
		Close();
		func?.Invoke();
	}

	public void ClickNo()
	{
		var func = noFunc;
		Close();
		func?.Invoke();
	}

	public void ClickOk()
	{
		var func = okFunc;
		Close();
		func?.Invoke();
	}
}
