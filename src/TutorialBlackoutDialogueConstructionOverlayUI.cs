/*
 * Shows tutorial dialogue text in an overlay in one of two modes: a "next" mode that keeps the
 * body image as it is, and an "ok" mode that hides the image. The "ok" mode also records that
 * certain upgrade or unlock tutorials were seen. Both modes switch the overlay on, and closing
 * switches it off.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class TutorialBlackoutDialogueConstructionOverlayUI : TutorialBlackoutDialogueOverlayUI {
    public Button okBtn;

    /// <summary>
    /// Unlike CustomInit, this leaves bodyImg's state and the player's seen flags untouched.
    /// </summary>
    public void Init2(TutorialDialogueID tutorialDialogueId) {
        this.okBtn.gameObject.SetActive(false);
        this.nextBtn.gameObject.SetActive(true);
        this.bodyLbl.text = Lexicon.GetTutorialDialogue(tutorialDialogueId).ParseGameText();

        this.gameObject.SetActive(true);
    }

    public void CustomInit(TutorialDialogueID tutorialDialogueId) {
        // hides the image.
        if(bodyImg != null) {
            bodyImg.gameObject.SetActive(false);
        }
        this.bodyLbl.text = Lexicon.GetTutorialDialogue(tutorialDialogueId).ParseGameText();

        this.okBtn.gameObject.SetActive(true);
        this.nextBtn.gameObject.SetActive(false);

        gameObject.SetActive(true);

        // Only these three ids record anything; any other id just shows its text.
        switch (tutorialDialogueId) {
            case TutorialDialogueID._Overlay_WatchtowerUpgrade:
                Player.me.RegisterWatchtowerUpgradeSeen();
                break;
            case TutorialDialogueID._Overlay_SurfaceMineUpgrade:
                Player.me.RegisterSurfaceMineUpgradeSeen();
                break;
            case TutorialDialogueID._Overlay_ShaftMineUnlock:
                Player.me.RegisterShaftMineUnlockSeen();
                break;
        }
    }

    public void Close() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Recording happened when shown, so dismissing only hides.
    /// </summary>
    public void ClickOk() {

        Close();
    }
}
