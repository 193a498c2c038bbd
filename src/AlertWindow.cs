/*
 * Shows a modal alert whose buttons depend on which callbacks were supplied. With neither a yes
 * nor a no action it shows one OK button; otherwise it shows yes and no buttons. ProcessOpen
 * stores the params, and every later handler reads them, so it must run before any click, key or
 * auto-close. Keyboard and right-click input go through the same click methods, and each of those
 * registers a close callback and then closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MiroRix.UI;
using TMPro;

public class AlertWindowParams : WindowParams
{
	public string title;
	public string message;
	public System.Action yesAction;
	public System.Action noAction;
	public System.Action okAction;
	public bool showBackgroundFade;
	public bool isWarning;
	/// <summary>
	/// Any value at or below zero, including the default -1, disables auto-close. A positive value
	/// is the delay in seconds, counted from the end of the open.
	/// </summary>
	public float autoCloseTimer = -1f;
}

public class AlertWindow : ProjectRomeWindow
{
	public GameObject bgFadeGrp;
	public Button yesBtn;
	public Button noBtn;
	public Button okBtn;
	public TextMeshProUGUI mainLbl;
	public Image background1Img;
	public Color warningCol;

	AlertWindowParams param;

	protected override IEnumerator ProcessOpen (WindowParams parameters)
	{
		param = parameters as AlertWindowParams;
		bgFadeGrp.SetActive(param.showBackgroundFade);
		
		mainLbl.text = param.message;

		// The same test decides single-button behaviour in OnRightClick and in the Enter/Y
		// handling in Update.
		var singleButton = param.yesAction == null && param.noAction == null;
		okBtn.gameObject.SetActive(singleButton);
		yesBtn.gameObject.SetActive(!singleButton);
		noBtn.gameObject.SetActive(!singleButton);

		background1Img.color = param.isWarning ? warningCol : Color.white;

		return base.ProcessOpen(parameters);
	}

	protected override void OnOpenComplete ()
	{
		base.OnOpenComplete ();
		// The timer starts only once opening has finished, so the delay never overlaps the open
		// transition.
		if (param.autoCloseTimer > 0f)
			StartCoroutine(AutoCloseCo(param.autoCloseTimer));
	}

	IEnumerator AutoCloseCo(float time)
	{
		yield return new WaitForSeconds(time);
		CloseSelf();
	}

	protected override void OnRightClick ()
	{
		if (param.yesAction == null && param.noAction == null)
		{
			ClickOK();
			return;
		}

		ClickNo();
	}

	protected override void Update()
	{
		base.Update();

		// Keys are ignored unless this window is enabled and is the window manager's current
		// window, so an alert under another window does not react.
		if (!isEnabled || WindowManager.instance.GetCurrentWindow() != this)
			return;

		// Escape/N prefers the no action. With neither action it acts as OK. With only a yes
		// action it does nothing.
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.N))
		{
			if (param.noAction != null)
			{
				ClickNo();
				return;
			}

			if (param.yesAction == null)
			{
				ClickOK();
				return;
			}			
		}
		else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Y))
		{
			// Enter/Y calls ClickYes whenever either action exists. If only noAction was given,
			// the yes close callback then runs nothing.
			if (param.yesAction == null && param.noAction == null)
			{
				ClickOK();
				return;
			}

			ClickYes();
		}
	}

	public void ClickYes ()
	{
		// The action is wrapped in a delegate handed to SetCloseFunc before CloseSelf, and is not
		// invoked directly here.
		SetCloseFunc(delegate() {
			if (param.yesAction != null)
			{
				param.yesAction();
			}
		});
		CloseSelf();
	}

	public void ClickNo ()
	{
		SetCloseFunc(delegate() {
			if (param.noAction != null)
			{
				param.noAction();
			}
		});
		CloseSelf();
	}

	public void ClickOK ()
	{
		// A close callback already set on the params is kept, so OK does not replace it with the
		// okAction wrapper.
		if (param.closeFunc == null)
		{
			SetCloseFunc(delegate() {
				if (param.okAction != null)
				{
					param.okAction();
				}
			});
		}
		CloseSelf();
	}
}
