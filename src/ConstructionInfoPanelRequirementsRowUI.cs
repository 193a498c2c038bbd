/*
 * A pooled row that shows one requirement's text and whether Player.me meets it, with a tech icon
 * for tech-researched requirements.
 */
using static Game;
using TMPro;
using UnityEngine.UI;

public class ConstructionInfoPanelRequirementsRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI descriptionLbl;
    public Image reqUnmetImg;
    public Image reqProgressImg;
    public Image reqMetImg;

    private Requirement requirement;
    public void Init(Requirement requirement)
    {
        this.requirement = requirement;
        
        if (requirement.type == Requirement.Type.Tech_Researched)
        {
            iconImg.sprite = IconManager.instance.GetSpriteIcon((TechID)requirement.targetId);
        }

        Refresh();
    }

    public override void Deactivate()
    {
        // Drops the requirement reference before the base deactivation, so a reused row holds no
        // earlier requirement.
        requirement = null;
        base.Deactivate();
    }

    private void Refresh()
    {
        descriptionLbl.text = Requirement.GetDebugText(requirement).ParseGameText();

        // The requirement is checked with null as the second argument; the unmet and met images
        // are toggled as exact opposites.
        var status = Requirement.CheckRequirement(Player.me, null, requirement);

        reqUnmetImg.gameObject.SetActive(!status);
        reqMetImg.gameObject.SetActive(status);
    }
}
