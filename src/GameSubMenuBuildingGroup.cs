/*
 * Holds one building category for a build-menu toggle, labels it with the category's name and
 * enables the object once Init runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameSubMenuBuildingGroup : BaseMonoBehaviour
{
    public Building.Category buildingCategory { get; private set; }

    public Toggle mainTgl;
    public TextMeshProUGUI mainLbl;

    public void Init(Building.Category buildingCategory)
    {
        this.buildingCategory = buildingCategory;

        mainLbl.text = Lexicon.GetName(buildingCategory);

        gameObject.SetActive(true);
    }
}
