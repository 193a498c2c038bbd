using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the tutorial's blackout overlays: a dialogue text, an optional image and a next button
/// that advances the tutorial.
/// </summary>
public class TutorialBlackoutDialogueOverlayUI : BaseMonoBehaviour {
    public TextMeshProUGUI bodyLbl;
    public Image bodyImg;
    public Button nextBtn;

    public void ClickNext() {
        Game.instance.tutorialManager2.Advance();
    }
}
