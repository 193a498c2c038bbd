using UnityEngine;

/// <summary>
/// Tutorial overlay shown over the entity info panel; it shows the segment's dialogue and waits for
/// next, whose advance actions hide it again.
/// </summary>
public class TutorialBlackoutDialogueEntityInfoOverlayUI : TutorialBlackoutDialogueOverlayUI {

    public void Init(TutorialSegment segment) {
        this.bodyLbl.text = Lexicon.GetTutorialDialogue(segment.dialogueId).ParseGameText();
        this.nextBtn.gameObject.SetActive(true);

        // The entity panel is kept in front of the overlay so the part being explained can be seen.
        GameUI.instance.entityInfoPanel2UI.transform.SetAsLastSibling();

        this.gameObject.SetActive(true);
    }
}
