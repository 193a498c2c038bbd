/*
 * Init only activates the hint GameObject; bodyLbl is not written here.
 */
using UnityEngine;
using TMPro;

public class ConstructionInfoPanelConstructionHintUI : BaseMonoBehaviour
{
    public TextMeshProUGUI bodyLbl;

    public void Init()
    {
        this.gameObject.SetActive(true);
    }
}
