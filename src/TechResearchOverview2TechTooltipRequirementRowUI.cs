/*
 * Shows one requirement in a tech tooltip with an icon, a name and whichever of the met and unmet
 * groups applies.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TechResearchOverview2TechTooltipRequirementRowUI : AssetPoolItem {

    #region Public Variables
    public Image iconImg;
    public GameObject metGrp;
    public GameObject unmetGrp;
    public TextMeshProUGUI nameLbl;
    #endregion
    
    public void Init(Requirement requirement) {
        // Only tech-researched requirements fill the row; for any other type the row keeps its
        // previous contents.
        if(requirement.type == Requirement.Type.Tech_Researched) {
            var techType = (TechID)requirement.targetId;
            iconImg.sprite = IconManager.instance.GetSpriteIcon(techType);
            nameLbl.text = techType.ToName();
            // Checked for the local player, with null as the second argument.
            var reqMet = Requirement.CheckRequirement(Player.me, null, requirement);
            metGrp.SetActive(reqMet);
            unmetGrp.SetActive(!reqMet);
        }
    }

    public override void Deactivate() {
        base.Deactivate();
    }

}
