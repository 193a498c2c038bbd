using UnityEngine;
using TMPro;

public class ConstructionInfoPanelInfoPanelUI : BaseMonoBehaviour
{
    public TextMeshProUGUI mainLbl;

    public void Init(string bodyStr)
    {
        mainLbl.text = bodyStr.ParseGameText();

        this.gameObject.SetActive(true);
    }
}
