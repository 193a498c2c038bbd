/*
 * Controls the screenshot panel. It picks one of three capture modes that decide which game UI
 * stays visible, edits the postcard title and border, triggers captures and opens the saved
 * screenshots. Init sets up the panel from the stored title and border size and subscribes to the
 * capture event. Close hides everything, restores the game UI and unsubscribes, so the two are
 * meant to be called as a pair. A capture shows a confirmation panel that fades out after a delay.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PostcardModePanelUI : BaseMonoBehaviour
{
    public enum Mode 
    {
		POSTCARD,
		PLAIN,
		INTERFACE
    }

    #region Inspector Variables
	public CanvasGroup capturalPanelCanvas;
    public GameObject capturedPanelUI;
    public PostcardModeOverlayPanelUI overlayPanelUI;
	public GameObject postcardSettingsGrp;
	public TMPro.TMP_InputField titleIpt;
	public Slider borderSizeSld;
	public Button viewExistingBtn;
	#endregion

	#region Run-time Variables
	private Mode mode;
	/// <summary>
	/// The title and border size live on this component, so they carry over when the panel is
	/// closed and opened again.
	/// </summary>
	private int postcardBorderSize = 32;
	private string postcardTitle;
	/// <summary>
	/// Set at the end of Init; the mode toggle handlers ignore events until then.
	/// </summary>
	private bool hasInit;
	#endregion

	#region Core Methods
	public void Init() 
    {
		if (Player.me == null)
			return;

		// The colony name is the default title only the first time; a title typed earlier is kept.
		if (this.postcardTitle == null)
			SetTitle(Player.me.colonyName);

		RefreshMode();

		this.borderSizeSld.value = postcardBorderSize;
		UpdateBorderSize(postcardBorderSize);
		this.titleIpt.text = this.postcardTitle;

		this.capturedPanelUI.gameObject.SetActive(false);
		this.gameObject.SetActive(true);

		this.viewExistingBtn.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.platformType != ProjectRomeSettings.PlatformType.Steam);

		GameEventAggregator.Listen(this, "POSTCARD_CAPTURED", this.OnPostcardCaptured);
		this.hasInit = true;
	}

	public void Close() 
    {
		this.overlayPanelUI.gameObject.SetActive(false);
		this.capturedPanelUI.gameObject.SetActive(false);
		this.gameObject.SetActive(false);

		GameUI.instance.gameObject.SetActive(true);
		Tooltip2UI.instance.gameObject.SetActive(true);
		GameUI.instance.inWorldOverlayHolder.gameObject.SetActive(true);
		GameEventAggregator.StopListening(this, "POSTCARD_CAPTURED");
	}
	#endregion

	#region Custom Methods
	private void SetMode(Mode mode) 
    {
		this.mode = mode;
		RefreshMode();
	}

	private void RefreshMode() 
    {
		// Only POSTCARD shows the frame and its settings, and only INTERFACE keeps the game UI,
		// tooltips and in-world overlays, so PLAIN hides both.
		this.overlayPanelUI.gameObject.SetActive(this.mode == Mode.POSTCARD);
		GameUI.instance.gameObject.SetActive(this.mode == Mode.INTERFACE);
		Tooltip2UI.instance.gameObject.SetActive(this.mode == Mode.INTERFACE);
		GameUI.instance.inWorldOverlayHolder.gameObject.SetActive(this.mode == Mode.INTERFACE);

		this.postcardSettingsGrp.SetActive(this.mode == Mode.POSTCARD);
	}

	private void SetTitle(string title) 
    {
		this.postcardTitle = title;
		this.overlayPanelUI.titleLbl.text = this.postcardTitle;
	}

	private void UpdateBorderSize(float size) 
	{
		// The slider value is truncated to an int for storage and for the overlay, so 32.7 becomes
		// 32. This panel's own inset uses the unrounded value.
		this.postcardBorderSize = (int)size;
		GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 10 + size, 300f);
		this.overlayPanelUI.UpdateBorderSize(postcardBorderSize);
	}
    #endregion

    #region Events
    private void Update() 
    {
		// Pressing Return while typing ends the title edit and skips the capture hotkey check for
		// that frame.
		if (Input.GetKeyDown(KeyCode.Return) && this.titleIpt.isFocused)
		{
			this.titleIpt.DeactivateInputField();
			return;
		}
		if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.TogglePostcardCapture]))
			GameUI.instance.CapturePostcard();
	}

	private void OnPostcardCaptured() 
    {
		this.capturedPanelUI.gameObject.SetActive(true);
		float animDuration = 1f;

        // Stops a running fade and shows the confirmation fully, so quick repeated captures
        // restart the fade rather than stacking tweens.
        iTween.Stop(this.gameObject);
        this.capturalPanelCanvas.alpha = 1f;
        // Holds the panel fully visible for 2 seconds, then fades its alpha to 0 over 1 second,
        // calling OnAnimUpdate by name on each step.
        iTween.ValueTo(this.gameObject, iTween.Hash(new object[]
        {
            "delay",
            2f,
            "time",
            animDuration,
            "from",
            this.capturalPanelCanvas.alpha,
            "to",
            0f,
            "easetype",
            iTween.EaseType.easeInOutSine,
            "onupdate",
            "OnAnimUpdate"
        }));
    }

    private void OnAnimUpdate(float val) {
        capturalPanelCanvas.alpha = val;
    }
    #endregion

    #region Button Events
    public void OnTogglePostcardMode(bool isOn)
    {
		if (isOn && this.hasInit)
			SetMode(Mode.POSTCARD);
    }

    public void OnTogglePlainMode(bool isOn)
    {
		if (isOn && this.hasInit)
			SetMode(Mode.PLAIN);
	}

    public void OnToggleInterfaceMode(bool isOn)
    {
		if (isOn && this.hasInit)
			SetMode(Mode.INTERFACE);
	}

	public void OnUpdateBorderSize(float size) 
	{
		UpdateBorderSize(size);
	}

	public void OnStartEditingTitle(string val) 
	{
		// Camera control stays off while the title is being edited and is turned back on in
		// OnEndEditingTitle.
		CameraManager.instance.SetEnabled(false);
	}

	public void OnUpdateTitle(string val) 
	{
		SetTitle(val);
	}

	public void OnEndEditingTitle(string val) 
	{
		CameraManager.instance.SetEnabled(true);
		// Clearing the selection takes focus off the input field.
		EventSystem.current.SetSelectedGameObject(null);
	}

	public void ClickTakePostcard()
	{
		GameUI.instance.CapturePostcard();
	}

	public void ClickViewPostcards()
	{
		// Pauses the game before the Steam overlay or the system file browser opens. On the
		// file-browser path, the folder under persistentDataPath is created first if it is
		// missing.
		CoreManager.instance.PauseGame();

		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
			Steamworks.SteamFriends.ActivateGameOverlay("Screenshots");
		else
		{
			var path = Path.Combine(Application.persistentDataPath, "Screenshots");

			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			OpenInFileBrowser.Open(path);
		}
	}

	public void ClickExit()
	{
		GameUI.instance.ToggleScreenshotMode();
	}
	#endregion
}
