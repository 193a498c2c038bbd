/*
 * Drives the in-game menu. Opening it from gameplay pauses a running game, and closing it resumes
 * the game only in that case. ProcessOpen chooses which buttons appear from the network mode, host
 * status, developer tools, build type and the current scenario. Each Click handler forwards to a
 * Do method. Quit and exit first check for unsaved progress or, in networked games, ask the player
 * to confirm conceding before calling the Confirm methods.
 */
using System;
using System.Collections;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using MiroRix.Network;
using Steamworks;
using I2.Loc;

/// <summary>
/// isFromGame marks an open from gameplay, which is the only case in which the menu changes the
/// pause state.
/// </summary>
public class GameMenuWindowParams : WindowParams
{
  public bool isFromGame;
}

public class GameMenuWindow : ProjectRomeWindow
{
  /// <summary>
  /// Static, so it outlives the window: true when this menu paused the game on open, telling
  /// DoClose to unpause. It is rewritten only when the menu is opened with isFromGame; otherwise it
  /// keeps its previous value.
  /// </summary>
  public static bool wasPaused;

  public Button saveGameBtn;
  public Button loadGameBtn;
  public Button reportBugBtn;
  public Button returnToMapEditorBtn;
  public Button rateMapBtn;
  public Button replayBtn;
  public Button bugReportsBtn;
  public GameObject concedeGameGrp;

  public TMPro.TextMeshProUGUI versionLbl;

  protected override void Enable()
  {
    base.Enable();
    // Removing a new delegate in Disable works because C# delegates compare equal by target and
    // method.
    DevTools.onToggled += new Action<bool>(this.DevTools_onToggled);
  }

  protected override void Disable()
  {
    base.Disable();
    DevTools.onToggled -= new Action<bool>(this.DevTools_onToggled);
  }

  private void DevTools_onToggled(bool isOn)
  {
    this.bugReportsBtn.gameObject.SetActive(isOn);
  }

  private void DoClose()
  {
    // TogglePauseGame undoes the pause made in ProcessOpen. A game that was already paused before
    // the menu opened stays paused.
    if (GameMenuWindow.wasPaused)
      CoreManager.instance.TogglePauseGame();
    MasterAudio.PlaySoundAndForget(AudioManager.instance.closeWindowSFX);
    this.CloseSelf();
  }

  private void DoPostcardMode()
  {
    // Screenshot mode is switched on from the close callback rather than immediately.
    this.SetCloseFunc(() => GameUI.instance.SetScreenshotMode(true));
    this.CloseSelf();
  }

  private void DoLoadGame()
  {
    // Unsaved changes make loading go through a confirmation alert. ConfirmLoadGame opens
    // LoadGameWindow either directly or from the alert's yes action.
    if (ResourceSingleton<SaveGameManager>.Instance.HasChangedSinceSave(Game.instance))
    {
      WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
      {
        message = LocalizationManager.GetTranslation("GameMenu_UnsavedProgress"),
        yesAction = new Action(this.ConfirmLoadGame)
      });
    }
    else
      this.ConfirmLoadGame();
  }

  private void ConfirmLoadGame() => WindowManager.instance.OpenWindow<LoadGameWindow>();

  private void DoSaveGame()
  {
    // The tutorial of challenge 0 cannot be saved, so an alert is shown instead of the save window.
    if (Game.instance.scenarioData.scenarioId == ChallengeData.challengeScenarioDict[0])
      WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams()
      {
        message = LocalizationManager.GetTranslation("TutorialCantSave")
      });
    else
      WindowManager.instance.OpenWindow<SaveGameWindow>();
  }

  private void DoReportBug()
  {
    // With developer tools on and shift held, the bug is registered against the ongoing replay
    // instead of as a normal report.
    if (ResourceSingleton<DevTools>.Instance.isOn && ResourceSingleton<DevTools>.Instance.IsShift())
      BugReportManager.RegisterOngoingReplayBug();
    else
      BugReportManager.RegisterBug();
  }

  private void DoReplay() => WindowManager.instance.OpenWindow<ReplayGameWindow>();

  private void DoBugReports() => WindowManager.instance.OpenWindow<BugReportsWindow>();

  private void DoOptions() => WindowManager.instance.OpenWindow<OptionsWindow>();

  private void DoHelp() => CoreManager.instance.OpenHelp();

  private void DoDiscord() => CoreManager.instance.OpenDiscord();

  private void DoQuit()
  {
    // Local games only warn about unsaved progress. In networked games the host gets the same
    // check, while a client must confirm conceding; any other network mode does nothing.
    if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
    {
      if (ResourceSingleton<SaveGameManager>.Instance.HasChangedSinceSave(Game.instance))
        WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
        {
          message = LocalizationManager.GetTranslation("GameMenu_UnsavedProgress"),
          yesAction = new Action(this.ConfirmQuit)
        });
      else
        this.ConfirmQuit();
    }
    else
    {
      if (Game.instance.networkMode != Game.NetworkMode.NETWORKED)
        return;
      // Clients see the co-op quit warning in Core_Multiplayer_Coop1 scenarios and the concede
      // check in every other game type.
      if (GameNetworkManager.instance.IsHost())
      {
        if (ResourceSingleton<SaveGameManager>.Instance.HasChangedSinceSave(Game.instance))
          WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
          {
            message = LocalizationManager.GetTranslation("GameMenu_UnsavedProgress"),
            yesAction = new Action(this.ConfirmQuit)
          });
        else
          this.ConfirmQuit();
      }
      else
        WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
        {
          message = Game.instance.scenarioData.scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1 ? LocalizationManager.GetTranslation("MPCoopQuitWarning") : LocalizationManager.GetTranslation("GameMenu_MultiplayerConcedeCheck"),
          yesAction = new Action(this.ConfirmConcede)
        });
    }
  }

  private void ConfirmConcede()
  {
    // Co-op games leave without recording a concede. Other game types record a
    // ConcedeGameUserCommand for Player.me first and then quit to the main menu.
    if (Game.instance.scenarioData.scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1)
    {
      this.ConfirmQuit();
    }
    else
    {
      Game.instance.RecordUserCommand(new ConcedeGameUserCommand(), Player.me);
      this.ConfirmQuit();
    }
  }

  private void ConfirmQuit() => CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);

  /// <summary>
  /// Networked games always ask for confirmation here, using the same co-op or concede text as a
  /// client quit, but the confirmed action only closes the application and records no concede.
  /// Local games confirm only when there are unsaved changes.
  /// </summary>
  private void DoExitGame()
  {
    if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
      WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
      {
        message = Game.instance.scenarioData.scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1 ? LocalizationManager.GetTranslation("MPCoopQuitWarning") : LocalizationManager.GetTranslation("GameMenu_MultiplayerConcedeCheck"),
        yesAction = new Action(this.ConfirmExitGame)
      });
    else if (ResourceSingleton<SaveGameManager>.Instance.HasChangedSinceSave(Game.instance))
      WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
      {
        message = LocalizationManager.GetTranslation("GameMenu_UnsavedProgress"),
        yesAction = new Action(this.ConfirmExitGame)
      });
    else
      this.ConfirmExitGame();
  }

  private void ConfirmExitGame() => Application.Quit();

  private void DoConcedeGame()
  {
    // The concede command is recorded from the close callback rather than immediately.
    this.SetCloseFunc(() => Game.instance.RecordUserCommand(new ConcedeGameUserCommand(), Player.me));
    this.CloseSelf();
  }

  protected override IEnumerator ProcessOpen(WindowParams parameters)
  {
    GameMenuWindowParams parameters1 = parameters as GameMenuWindowParams;
    this.DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);
    // Pause is managed only for opens from gameplay. A running game is paused and wasPaused is set
    // to true; an already paused game sets wasPaused to false, so closing leaves it paused.
    if (parameters1 != null && parameters1.isFromGame)
    {
      if (!CoreManager.instance.IsPaused())
      {
        GameMenuWindow.wasPaused = true;
        CoreManager.instance.PauseGame();
      }
      else
        GameMenuWindow.wasPaused = false;
    }
    // Save, load and bug report are offered in local games, with developer tools on, or to the
    // host of a networked game. Example: a networked client with developer tools off gets false,
    // so all three buttons are hidden.
    bool canSaveLoadAndReport = Game.instance.networkMode == Game.NetworkMode.LOCAL || ResourceSingleton<DevTools>.Instance.isOn || Game.instance.networkMode == Game.NetworkMode.NETWORKED && GameNetworkManager.instance.IsHost();
    this.saveGameBtn.gameObject.SetActive(canSaveLoadAndReport);
    this.loadGameBtn.gameObject.SetActive(canSaveLoadAndReport);
    // Rate map appears only for games started from a published file, i.e. a nonzero
    // publishedFileId.
    this.rateMapBtn.gameObject.SetActive(Game.instance.publishedFileId != 0UL);
    this.returnToMapEditorBtn.gameObject.SetActive(Game.instance.isScenarioTest);
    // Replay requires a local game plus either developer tools or a build type other than Release.
    this.replayBtn.gameObject.SetActive(Game.instance.networkMode == Game.NetworkMode.LOCAL && (ResourceSingleton<DevTools>.Instance.isOn || ResourceSingleton<ProjectRomeSettings>.Instance.buildType != ProjectRomeSettings.BuildType.Release));
    // Concede appears only in networked games for a player who is not yet defeated, and in team
    // mode only when teams has more than one entry.
    this.concedeGameGrp.SetActive(Game.instance.networkMode == Game.NetworkMode.NETWORKED && Player.me.gameplayState != Player.GameplayState.Defeated && (!Game.instance.playerManager.isTeamMode || Game.instance.playerManager.teams.Count > 1));
    this.reportBugBtn.gameObject.SetActive(canSaveLoadAndReport);
    this.versionLbl.text = ResourceSingleton<ProjectRomeSettings>.Instance.version;
    return base.ProcessOpen(parameters);
  }

  protected override void OnRightClick() => this.DoClose();

  [UsedImplicitly]
  public void ClickClose() => this.DoClose();

  [UsedImplicitly]
  public void ClickPostcardMode() => this.DoPostcardMode();

  /// <summary>
  /// Opens the Steam overlay on the workshop page for the current publishedFileId.
  /// </summary>
  [UsedImplicitly]
  public void ClickRateMap() => SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + Game.instance.publishedFileId.ToString());

  [UsedImplicitly]
  public void ClickLoadGame() => this.DoLoadGame();

  [UsedImplicitly]
  public void ClickSaveGame() => this.DoSaveGame();

  [UsedImplicitly]
  public void ClickReplayGame() => this.DoReplay();

  [UsedImplicitly]
  public void ClickReportBug() => this.DoReportBug();

  [UsedImplicitly]
  public void ClickBugReports() => this.DoBugReports();

  [UsedImplicitly]
  public void ClickOptions() => this.DoOptions();

  [UsedImplicitly]
  public void ClickHelp() => this.DoHelp();

  [UsedImplicitly]
  public void ClickDiscord() => this.DoDiscord();

  [UsedImplicitly]
  public void ClickQuit() => this.DoQuit();

  [UsedImplicitly]
  public void ClickBackToMapEditor() => CoreManager.instance.ReturnFromTestScenario();

  [UsedImplicitly]
  public void ClickExitGame() => this.DoExitGame();

  [UsedImplicitly]
  public void ClickConcedeGame() => this.DoConcedeGame();
}
