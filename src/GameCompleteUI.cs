/*
 * Shows the end-of-game banner with a localized header chosen from the network mode, team mode and
 * who won, and after a short delay lets any key move on. Init sets the header, hides the continue
 * prompt, shows the object and starts a timeout coroutine. That coroutine sets canClickToContinue
 * and reveals the prompt, and Update only reacts to keys once the flag is set. On a key press it
 * clears the game-complete state of the game UI, camera and input, pauses the game and opens one
 * follow-up window. Hide, InitGame and UnInitGame all go through Reset, which stops the timeout
 * and hides everything.
 */
using System;
using System.Collections;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using UnityEngine;
using TMPro;

public class GameCompleteUI : BaseMonoBehaviour
{
    public TextMeshProUGUI mainHeaderLbl;
    public GameObject clickToContinueGrp;

    /// <summary>
    /// Gate for Update; it is false from Init and Reset until DoGameTimeOutCo finishes, so key
    /// presses during the delay are ignored.
    /// </summary>
    private bool canClickToContinue;
    /// <summary>
    /// Handle to the pending timeout, kept so Reset can stop it before it reveals the prompt.
    /// </summary>
    private Coroutine timeoutCo;

    public void Init()
    {
        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED) 
        { 
            if (Game.instance.playerManager.isTeamMode) 
            { 
                // Multiplayer game is in team mode
                if (Player.me.team.gameplayState == Team.GameplayState.Active)
                {
                    // A lone team gets the plain completion title instead of the multiplayer win
                    // text.
                    if (Game.instance.playerManager.teams.Count == 1)
                    {
                        mainHeaderLbl.text = LocalizationManager.GetTranslation("GameComplete_Title");
                    }
                    else
                    {
                        mainHeaderLbl.text = LocalizationManager.GetTranslation("GameComplete_MP_Won");
                    }
                }
                else 
                {
                    // Otherwise the first team still Active is named as the winner, and if no team
                    // is Active the header falls back to the loss text.
                    Team t = Game.instance.playerManager.teams.Find((Team _p)=>
                    {
                        return _p.gameplayState == Team.GameplayState.Active;
                    });
                    mainHeaderLbl.text = t!= null? LocalizationManager.GetTranslation("GameComplete_MP_PlayerWon").FormatString(t.name): LocalizationManager.GetTranslation("GameComplete_MP_Lost");
                }
            }
            else 
            {
                // Outside team mode, each player's gameCompleteData decides the winner.
                if (Player.me.gameCompleteData.IsWinner())
                {
                    mainHeaderLbl.text = LocalizationManager.GetTranslation("GameComplete_MP_Won");
                }
                else 
                {
                    // The first player flagged as winner is named; Find returns null when none is,
                    // which gives the loss text.
                    Player p = Game.instance.playerManager.players.Find((Player _p)=>
                    {
                        return _p.gameCompleteData.IsWinner();
                    });
                    mainHeaderLbl.text = p != null? LocalizationManager.GetTranslation("GameComplete_MP_PlayerWon").FormatString(p.name): LocalizationManager.GetTranslation("GameComplete_MP_Lost");
                }
            } 
        }
        else 
        { 
            // Games that are not networked always show the plain completion title.
            mainHeaderLbl.text = LocalizationManager.GetTranslation("GameComplete_Title");
        }

        // The prompt is hidden and clicks are blocked before the banner is shown, so state from an
        // earlier showing does not carry over.
        canClickToContinue = false;
        clickToContinueGrp.SetActive(false);
        gameObject.SetActive(true);
        timeoutCo = StartCoroutine(DoGameTimeOutCo());
    }

    public void Hide()
    {
        Reset();
    }

    public void InitGame()
    {
        Reset();
    }

    public void UnInitGame()
    {
        Reset();
    }

    /// <summary>
    /// Runs whether or not Init ran; a null handle just skips StopCoroutine.
    /// </summary>
    private void Reset()
    {
        canClickToContinue = false;
        if (timeoutCo != null)
        {
            StopCoroutine(timeoutCo);
        }

        gameObject.SetActive(false);
        clickToContinueGrp.SetActive(false);
    }

    IEnumerator DoGameTimeOutCo()
    {
        // If V is held when the coroutine starts, there is no yield, so the rest of the body runs
        // inside StartCoroutine and the prompt appears at once.
        if(!Input.GetKey(KeyCode.V))
        yield return new WaitForSeconds(2);

        canClickToContinue = true;
        clickToContinueGrp.SetActive(true);
    }

    void Update()
    {
        // anyKeyDown is true only on the frame a key or mouse button goes down, so holding a key
        // does not fire this every frame.
        if (canClickToContinue && Input.anyKeyDown)
        {
            GameUI.instance.ClearGameComplete();
            CameraManager.instance.ClearGameComplete();
            CoreManager.instance.PauseGame();
            InputManager.instance.ClearGameComplete();
            // A queued high score takes priority: its submission window opens and none of the
            // end-game windows below are opened.
            if (ResourceSingleton<HighScoreManager>.Instance.HasQueuedHighScore())
            {
                WindowManager.instance.OpenWindow<SubmittingHighScoreWindow>();
            }
            else
            {
                if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
                {
                    ScenarioID scenarioId = Game.instance.scenarioData.scenarioId;

                    // Co-op economic games outside sandbox use the single-player result window,
                    // but a client must wait until the host has submitted its score.
                    if (scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1 && // if coop mode
                        ResourceSingleton<ScenarioManager>.Instance.IsEconomicScenario(scenarioId) && // if economic mode
                        !Game.instance.isSandbox) // if not sandbox
                    {
                        if (!GameNetworkManager.instance.IsHost() && // if not host
                            !GameNetworkManager.instance.hasHostSubmittedScore) // if host has not yet submitted
                        {
                            WindowManager.instance.OpenWindow<WaitingForHostSubmissionWindow>();
                        }
                        else
                        {
                            WindowManager.instance.OpenWindow<GameCompleteWindow>();
                        }
                    }
                    else
                    {
                        // Every other networked scenario uses the multiplayer result window.
                        WindowManager.instance.OpenWindow<GameCompleteMultiplayerWindow>();
                    }
                }
                else
                {
                    WindowManager.instance.OpenWindow<GameCompleteWindow>();
                }
            }
        }
    }
}
