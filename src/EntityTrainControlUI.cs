/*
 * Shows a train's status and progress with buttons to advance it to its next station, pause it or
 * resume it. The buttons are wired in AddListeners and unwired in RemoveListeners, and each one
 * only records a user command for the local player. Refresh reads the train's status, control
 * state and progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityTrainControlUI : EntitySubInfoUI
{
	public Text statusLbl;

	public Button advanceBtn;

	public Button pauseBtn;

	public Button resumeBtn;

	public RawImage progressBar;

	private Train train;

	/// <summary>
	/// Full width of the progress bar in UI units, scaled by the train's progress.
	/// </summary>
	private float maxWidth = 290f;

	public void Init(Train train)
	{
		this.train = train;
		Refresh();
		Open();
	}

	protected override void AddListeners()
	{
		advanceBtn.onClick.AddListener(OnAdvance);
		pauseBtn.onClick.AddListener(OnPause);
		resumeBtn.onClick.AddListener(OnResume);
	}

	protected override void RemoveListeners()
	{
		advanceBtn.onClick.RemoveListener(OnAdvance);
		pauseBtn.onClick.RemoveListener(OnPause);
		resumeBtn.onClick.RemoveListener(OnResume);
	}

	private void OnAdvance()
	{
		Game.instance.RecordUserCommand(new AdvanceTrainStationUserCommand(train), Player.me);
	}

	private void OnPause()
	{
		Game.instance.RecordUserCommand(new ChangeTrainControlStateUserCommand(train, Train.ControlState.DISABLED), Player.me);
	}

	private void OnResume()
	{
		Game.instance.RecordUserCommand(new ChangeTrainControlStateUserCommand(train, Train.ControlState.ACTIVE), Player.me);
	}

	public override void Refresh()
	{
		statusLbl.text = train.GetStatus();
		// Exactly one of pause and resume is visible: pause while ACTIVE, resume for any other
		// control state.
		pauseBtn.gameObject.SetActive(train.controlState == Train.ControlState.ACTIVE);
		resumeBtn.gameObject.SetActive(train.controlState != Train.ControlState.ACTIVE);
		float progress = train.GetProgress();
		// Only the width changes. Example: progress 0.5 gives 145 of the 290 units.
		progressBar.rectTransform.sizeDelta = new Vector2(maxWidth * progress, progressBar.rectTransform.sizeDelta.y);
	}

	public override void Close()
	{
		base.Close();
		train = null;
	}
}
