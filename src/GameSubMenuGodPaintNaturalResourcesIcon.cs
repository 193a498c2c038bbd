/*
 * Holds one natural resource type for a paint-menu toggle, labels the toggle with the type's name
 * and enables the object once Init has run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameSubMenuGodPaintNaturalResourcesIcon : BaseMonoBehaviour
{
    public NaturalResourceID naturalResourceType { get; private set; }

    public Toggle mainTgl;
    public TextMeshProUGUI mainLbl;

    public void Init(NaturalResourceID naturalResourceType)
    {
        this.naturalResourceType = naturalResourceType;
        mainLbl.text = naturalResourceType.ToName();
        gameObject.SetActive(true);
    }
}
