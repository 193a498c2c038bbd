/*
 * Asks for a game id and hands it to the downloading window. A joinSource is attached so that a
 * failure or a close returns to the co-op campaign screen or the multiplayer menu, matching the
 * mode the window was opened with. Pressing Enter while this is the current enabled window does
 * the same as the join button.
 */
using System;
using System.Collections;
using MiroRix.Network;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JoinMultiplayerGameWindow : ProjectRomeWindow
{
    public enum Mode
    {
        /// <summary>
        /// CoopCampaign makes both the back action and a failed join return to the co-op scenario
        /// screen.
        /// </summary>
        Default, CoopCampaign
    }

    public class Params : WindowParams
    {
        public Mode mode = Mode.Default;
    }

    public TMP_InputField nameIpt;
    public GameObject errorGrp;
    public TextMeshProUGUI errorLbl;

    private Params param;

    private void DoJoin()
    {
        // Surrounding spaces are trimmed, so an input of only spaces counts as empty and shows the
        // error instead of joining.
        string gameId = nameIpt.text.Trim();

        if (gameId.Length == 0)
        {
            errorGrp.SetActive(true);
            errorLbl.text = I2.Loc.LocalizationManager.GetTranslation("MP_EnterPassword");
            return;
        }

        MultiplayerManager.JoinSource joinSource = param != null && param.mode == Mode.CoopCampaign
            ? MultiplayerManager.JoinSource.CoopCampaign1
            : MultiplayerManager.JoinSource.MultiplayerLobby;

        // The downloading window opens from the close callback, so it opens after this window has
        // closed.
        SetCloseFunc(() =>
        {
            WindowManager.instance.OpenWindow<JoinMultiplayerDownloadingWindow>(new JoinMultiplayerDownloadingWindowParams()
            {
                gameId = gameId, joinSource = joinSource
            });
        });

        CloseSelf();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as Params;
        errorGrp.SetActive(false);

        return base.ProcessOpen(parameters);
    }

    protected override void Update()
    {
        base.Update();

        // Enter is handled only while this window is enabled and is the current window, so key
        // presses on other windows do not start a join.
        if (isEnabled && WindowManager.instance.GetCurrentWindow() == this)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                DoJoin();
            }
        }
    }

    private void DoClose()
    {
        // A missing Params is treated as Default mode.
        if (param != null && param.mode == Mode.CoopCampaign)
        {
            WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams()
            {
                mode = PlayScenario3Window.Mode.MPCoop1,
            });
            return;
        }

        WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
    }

    protected override void OnRightClick()
    {
        DoClose();
    }

    #region UI Events

    public void ClickJoin()
    {
        DoJoin();
    }

    public void ClickClose()
    {
        DoClose();
    }
    #endregion
}
