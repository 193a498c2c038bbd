/*
 * Scene-level UI root. Awake publishes this object and the game, scenario and map editor UIs as
 * static instances, and hides the gameplay and editor UIs. The mode passed to OnUpdateMode is
 * stored. It decides which top-level object is visible and which menu window OpenMenuWindow opens.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;
using DarkTonic.MasterAudio;

public class UIManager : BaseMonoBehaviour
{
	public static UIManager instance;

	public Canvas mainCanvas;
	public Camera mainCamera;
	public CanvasScaler canvasScaler;
	public GameObject background;
	public GameUI gameUI;
	public ScenarioUI scenarioUI;
	public MapEditorUI mapEditorUI;
	public Tooltip2UI tooltip2UI;
	public TextMeshProUGUI debugLbl;

	CoreManager.Mode mode;
	
	void Awake()
	{
		instance = this;
		
		GameUI.instance = gameUI;
		ScenarioUI.instance = scenarioUI;
		MapEditorUI.instance = mapEditorUI;
		
		gameUI.gameObject.SetActive(false);
		mapEditorUI.gameObject.SetActive(false);
	}

	void Start()
	{
		// EMPTY matches no case in OnUpdateMode, so all three toggled objects stay hidden until a
		// real mode is set.
		OnUpdateMode(CoreManager.Mode.EMPTY);
	}

	void OnDestroy()
	{
		instance = null;
	}

	public void OnUpdateCanvasScaler()
	{
		if (ProjectRomeUser.me != null)
			canvasScaler.matchWidthOrHeight = ProjectRomeUser.me.isUIAspectMatchWidth ? 0 : 1;
	}
	
	public void OnUpdateMode(CoreManager.Mode mode)
	{
        this.mode = mode;
        OnUpdateCanvasScaler();

        // Everything is hidden first so only the mode's object shows. Modes without a case, such
        // as EMPTY, show none, and scenarioUI is never toggled here.
        gameUI.gameObject.SetActive(false);
        mapEditorUI.gameObject.SetActive(false);
        background.gameObject.SetActive(false);

        switch (mode)
        {
            case CoreManager.Mode.GAMEPLAY:
                gameUI.gameObject.SetActive(true);
                break;            
            case CoreManager.Mode.SCENARIO_EDITOR:
                mapEditorUI.gameObject.SetActive(true);
                break;
            case CoreManager.Mode.MAIN_MENU:
                background.gameObject.SetActive(true);
                break;
        }
    }

	public void OpenMenuWindow()
	{
		// Only gameplay and the scenario editor open a window. Other modes open nothing.
		switch (mode)
		{
			case CoreManager.Mode.GAMEPLAY:
	            WindowManager.instance.OpenWindow<GameMenuWindow>(
	            	new GameMenuWindowParams { isFromGame = true });
				break;
			case CoreManager.Mode.SCENARIO_EDITOR:
	            WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
				break;
		}
        // The sound plays in every mode, even when no window opened.
        MasterAudio.PlaySoundAndForget(AudioManager.instance.mainMenuSFX);
	}

	public void OnUpdateDebug()
	{
	}
}
