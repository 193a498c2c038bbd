/*
 * Shows, in the research graph, the icon of the tech that a building research project produces.
 * Init stores the project and sets the icon from its tech id, and UnInit clears the project
 * reference.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TechResearchGraphTargetBuildingOutputUI : BaseMonoBehaviour {

    public Image outputIconImg;
    public BuildingTechResearchProject techResearchProject { get; private set; }

    public void Init(BuildingTechResearchProject techResearchProject) {
        this.techResearchProject = techResearchProject;
        outputIconImg.sprite = IconManager.instance.GetSpriteIcon(techResearchProject.techId);
        Refresh();
    }
    public void UnInit() {
        this.techResearchProject = null;
    }
    public void Refresh() {
        
    }
}
