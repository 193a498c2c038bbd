/*
 * Holds one flora type for a paint-menu toggle, shows its name and enables the object when Init
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameSubMenuGodPaintFloraIcon : BaseMonoBehaviour
{
    public FloraID floraType { get; private set; }

    public Toggle mainTgl;
    public TextMeshProUGUI mainLbl;

    public void Init(FloraID floraType)
    {
        this.floraType = floraType;
        mainLbl.text = floraType.ToName();

        gameObject.SetActive(true);
    }
}
