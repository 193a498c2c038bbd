/*
 * Shows a two-page localized story intro while its music plays. index picks the page, and
 * RefreshIntro fills the title and body. Page one shows the next group and page two shows the
 * begin group. Next and Begin both go through DoNext, which moves from page one to page two and
 * closes the window from page two.
 */
using MiroRix.UI;
using System.Collections;
using TMPro;
using UnityEngine;

public class StoryIntroWindow : ProjectRomeWindow {
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI mainLbl;
    public GameObject nextGrp;
    public GameObject beginGrp;
    [Header("audio")]
    [DarkTonic.MasterAudio.SoundGroup]
    public string storySoFarMusic;


    /// <summary>
    /// Current page: 0 shows the first description with "(1/2)", 1 shows the second with "(2/2)".
    /// </summary>
    private int index;


    private void RefreshIntro() {
        if (index == 0) {
            titleLbl.text = Lexicon.GetLocalizedText("IntroTitle", false) + " (1/2)";

            Debug.LogFormat("Lexicon.GetLocalizedText(\"IntroDescription1\"): {0}", Lexicon.GetLocalizedText("IntroDescription1", false));
            mainLbl.text = Lexicon.GetLocalizedText("IntroDescription1", false);
            nextGrp.SetActive(true);
            beginGrp.SetActive(false);
        } else if (index == 1) {
            titleLbl.text = Lexicon.GetLocalizedText("IntroTitle", false) + " (2/2)";
            mainLbl.text = Lexicon.GetLocalizedText("IntroDescription2", false);
            nextGrp.SetActive(false);
            beginGrp.SetActive(true);
        }
    }


    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        // The music started here is faded out over two seconds in ProcessClose.
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(storySoFarMusic);

        RefreshIntro();

        return base.ProcessOpen(parameters);
    }

    protected override IEnumerator ProcessClose() {
        DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound(storySoFarMusic, 2f);

        return base.ProcessClose();
    }


    /// <summary>
    /// On the second page this closes instead of incrementing, so index never goes past 1.
    /// </summary>
    private void DoNext() {
        if (index == 1) {
            CloseSelf();
        } else {
            index++;
            RefreshIntro();
        }
    }


    public void ClickBegin() {
        DoNext();
    }

    public void ClickNext() {
        DoNext();
    }
}
