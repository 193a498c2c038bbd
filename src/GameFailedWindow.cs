/*
 * Shows the game-over screen with three choices: retry, return to the main menu, or close the
 * window and continue. Retry registers the restart as the window's close callback and then closes
 * the window. The callback uses the sandbox settings for sandbox games, and the scenario id and
 * difficulty otherwise. While enabled, the window stays subscribed to DevTools.onToggled, and it
 * calls that handler once on open.
 */
using System;
using System.Collections;
using MiroRix.UI;
using JetBrains.Annotations;
using UnityEngine;

public class GameFailedWindow : ProjectRomeWindow
{
  protected override void Enable()
  {
    base.Enable();
    DevTools.onToggled += new Action<bool>(this.DevTools_onToggled);
  }

  protected override void Disable()
  {
    base.Disable();
    DevTools.onToggled -= new Action<bool>(this.DevTools_onToggled);
  }

  private void DevTools_onToggled(bool isOn)
  {
  }

  private void Refresh()
  {
  }

  private void DoQuit() => CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);

  protected override IEnumerator ProcessOpen(WindowParams parameters)
  {
    this.DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);
    return base.ProcessOpen(parameters);
  }

  [UsedImplicitly]
  public void ClickRetry()
  {
    this.SetCloseFunc(() =>
    {
      Debug.LogFormat("Game.instance.isSandbox: {0}", Game.instance.isSandbox);
      Debug.LogFormat("Game.instance.sandboxGameSettings: {0}", Game.instance.sandboxGameSettings);
      if (Game.instance.isSandbox)
        CoreManager.instance.QuitGame(Game.instance.sandboxGameSettings);
      else
        CoreManager.instance.QuitGame(Game.instance.scenarioData.scenarioId, Game.instance.scenarioData.difficulty);
    });
    this.CloseSelf();
  }

  [UsedImplicitly]
  public void ClickMainMenu() => this.DoQuit();

  [UsedImplicitly]
  public void ClickContinue() => this.CloseSelf();
}
