/*
 * End screen for a timed challenge. It shows the game-over bot in the player's colour and awards a
 * medal by comparing the elapsed game tick with the challenge's three time limits. It also fills
 * the achievement rows and the time taken, pauses the game and starts the completion audio.
 * Continue resumes at speed 1, Retry restarts the same scenario on HARD with challenges enabled,
 * and Main Menu quits, asking first if there is unsaved progress. Destroying the window switches
 * the bot camera and group off again.
 */
using MiroRix.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChallengeCompleteWindow : ProjectRomeWindow
{
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI messageLbl;

    public ChallengeWindowChallengeAchievementRowUI[] achievementRows;

    public TextMeshProUGUI thisTimeLbl;

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        GameRender.instance.botCamera.enabled = true;
        GameRender.instance.gameOverBot.SetState(true, false);
        GameRender.instance.gameOverBot.SetColour(Player.me.colourId);
        GameRender.instance.botGrp.SetActive(true);

        // The challenge id is looked up from the running scenario's id.
        int challengeId = ChallengeData.scenarioChallengeDict[Game.instance.scenarioData.scenarioId];

        int medal = 0;
        if(ChallengeData.challengeAchievementDict.TryGetValue(challengeId, out List<AchievementID> achievements))
        {

            // The limits are tested in order, and the first one beaten sets the medal; each test
            // is strict. With limits 1000, 2000 and 3000, a gameTick of 1500 gives medal 2, and a
            // gameTick of 3000 gives 0, which shows the fail message.
            if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[achievements[0]])
            {
                medal = 1;
            }
            else if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[achievements[1]])
            {
                medal = 2;
            }
            else if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[achievements[2]])
            {
                medal = 3;
            }
        }
        titleLbl.text = I2.Loc.LocalizationManager.GetTranslation("Challenge_" + challengeId + "_Name");
        if (medal == 0)
        {
            messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("ChallengeComplete_MessageFail");
        }
        else
        {
            messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("ChallengeComplete_Message" + medal);
        }

        for (int i = 0; i < achievementRows.Length; i++)
        {
            var row = achievementRows[i];
            // Rows are filled in reverse, so with three rows, row 0 shows achievement 2 and row 2
            // shows achievement 0.
            int index = achievementRows.Length - 1 - i;
            row.Init(challengeId, index, ChallengeData.challengeAchievementDict[challengeId][index]);
        }

        thisTimeLbl.text = Game.instance.gameTick.FormatGameTimeRoundedWordy();

        Game.instance.hasShownChallengeCompleteScreen = true;
        if (!CoreManager.instance.IsPaused()) CoreManager.instance.PauseGame();

        AudioManager.instance.OnGameCompleteStart();

        return base.ProcessOpen(parameters);
    }

    public override void FinaliseDestroy()
    {
        GameRender.instance.botCamera.enabled = false;
        GameRender.instance.botGrp.SetActive(false);

        base.FinaliseDestroy();
    }

    void ExitGame()
    {
        if (ResourceSingleton<SaveGameManager>.Instance.HasChangedSinceSave(Game.instance))
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
            {
                message = I2.Loc.LocalizationManager.GetTranslation("GameMenu_UnsavedProgress"),
                yesAction = ConfirmExitGame,
            });
            // Returning here leaves the quit to the alert's yes action.
            return;
        }

        ConfirmExitGame();
    }

    void ConfirmExitGame()
    {
        CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
    }

    void RetryGame()
    {
        // The challenge flag is set before QuitGame so that it is already in place when the
        // scenario restarts.
        CoreManager.instance.injectIsChallengeEnabled = true;
        CoreManager.instance.QuitGame(Game.instance.scenarioData.scenarioId, ScenarioDifficulty.HARD);
    }

    public void ClickContinue()
    {
        CoreManager.instance.SetGameSpeed(1, false);
        GameUI.instance.RevertToGameUI();
        CloseSelf();

        AudioManager.instance.OnGameCompleteContinue();
    }

    public void ClickRetry()
    {
        RetryGame();

        AudioManager.instance.OnGameCompleteQuit();
    }

    public void ClickMainMenu()
    {
        ExitGame();

        AudioManager.instance.OnGameCompleteQuit();
    }
}
