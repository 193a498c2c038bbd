/*
 * Shows one requirement with its text and whichever of the met and unmet groups applies to the
 * local player.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechResearchRequirementRowUI : AssetPoolItem {

    #region Public Variables
    public Image iconImg;
    public TMPro.TextMeshProUGUI titleLbl;
    public GameObject metGrp;
    public GameObject unmetGrp;
    #endregion

    private Requirement requirement;
    public void Init(Requirement requirement) {
        this.requirement = requirement;
        // The text is set once in Init; Refresh updates only the met state, so it can run again
        // without rebuilding the text.
        titleLbl.text = Requirement.GetDebugText(requirement).ParseGameText();
        Refresh();
    }

    public override void Deactivate() {
        requirement = null;
        base.Deactivate();
    }

    public void Refresh() {
        // Uses the same check as the tooltip row, for the local player with a null second
        // argument.
        var isMet = Requirement.CheckRequirement(Player.me, null, requirement);
        metGrp.SetActive(isMet);
        unmetGrp.SetActive(!isMet);
    }

}
