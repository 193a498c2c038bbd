/*
 * Lets the player set their display name when opened from the options, a main-menu prompt or the
 * end of a game. ProcessOpen prefills the name field and shows the skip button and background fade
 * only for the game-complete source. OK validates the name through TrySubmit. OK, skip and close
 * then all go through CustomClose, which chooses what happens next from the source. After a
 * completed game, a confirmed name also sends the high score, and the window closes only once the
 * server reply arrives.
 */
using MiroRix.UI;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetUsernameWindow : ProjectRomeWindow {
    public enum SourceType {
        Options,
        MainMenuPrompt,
        GameComplete,
    }


    public GameObject fadeBackgroundGrp;
    public TMP_InputField nameIpt;
    public GameObject errorGrp;
    public TextMeshProUGUI errorLbl;
    public GameObject buttonsGrp;
    public Button skipBtn;
    public GameObject submittingGrp;


    private SetUsernameWindowParams param;


    /// <summary>
    /// Trims before checking, so a name of only spaces counts as empty. On empty input it shows the
    /// error and leaves the stored name unchanged.
    /// </summary>
    private bool TrySubmit() {
        string t = nameIpt.text.Trim();
        if (t.Length == 0) {
            errorGrp.SetActive(true);
            errorLbl.text = "Enter characters";
            return false;
        }

        // Only the trimmed text is stored as the name.
        ProjectRomeUser.me.SetName(t);
        return true;
    }


    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        param = parameters as SetUsernameWindowParams;

        errorGrp.SetActive(false);

        // A name still equal to "Player 1" is replaced by a random suggestion. Unity's integer
        // Random.Range excludes its upper bound, so this gives names from "Player 0" to "Player
        // 99999998", such as "Player 4821".
        if (ProjectRomeUser.me.name == "Player 1") {
            nameIpt.text = "Player " + UnityEngine.Random.Range(0, 99999999).ToString();
        } else {
            nameIpt.text = ProjectRomeUser.me.name;
        }

        // Skip and the fade are shown only after a completed game. From the other sources, close
        // is the only way out without setting a name.
        skipBtn.gameObject.SetActive(param.sourceType == SourceType.GameComplete);

        fadeBackgroundGrp.SetActive(param.sourceType == SourceType.GameComplete);

        submittingGrp.gameObject.SetActive(false);

        return base.ProcessOpen(parameters);
    }


    private void CustomClose(bool isConfirm) {
        switch (param.sourceType) {
            case SourceType.Options:
                // Options always returns to the game controls window, whether or not a name was
                // confirmed.
                WindowManager.instance.OpenWindow<GameControlsWindow>();
                break;

            case SourceType.MainMenuPrompt:
                if (isConfirm) {
                    // The automatic high-score check runs only when a name was confirmed, before
                    // the main menu opens.
                    ProjectRomeUser.me.CheckAutoHighScoresSubmitted();
                }

                WindowManager.instance.OpenWindow<MainMenuWindow>();
                break;

            case SourceType.GameComplete:
                // On confirm, the submitting group replaces the buttons group and the window stays
                // open; closing is left to OnHighScoreSubmitted.
                if (isConfirm) {
                    ResourceSingleton<HighScoreManager>.Instance.SubmitHighScore(param.scenarioId, param.newTime, "", "", "", OnHighScoreSubmitted).Send();

                    submittingGrp.SetActive(true);
                    buttonsGrp.SetActive(false);
                } else {
                    CloseSelf();
                }
                break;
        }
    }

    /// <summary>
    /// Closes on any reply. resp is not inspected, so a failed submission also closes the window.
    /// </summary>
    private void OnHighScoreSubmitted(ServerResponse resp) {
        CloseSelf();
    }


    /// <summary>
    /// If TrySubmit rejects the name, nothing else happens and the window stays open with the error
    /// showing.
    /// </summary>
    public void ClickOK() {
        bool isOk = TrySubmit();
        if (isOk) {
            CustomClose(true);
        }
    }

    public void ClickSkip() {
        CustomClose(false);
    }

    public void ClickClose() {
        CustomClose(false);
    }
}
