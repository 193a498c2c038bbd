/*
 * Writes the entity's full description, passed through ParseGameText, into the label without
 * changing the panel's visibility.
 */
using UnityEngine;
using TMPro;

public class ConstructionInfoPanelDescriptionUI : BaseMonoBehaviour
{
    public TextMeshProUGUI mainLbl;

    public void Init(EntityInfo entityInfo)
    {
        var bodyStr = Lexicon.GetFullDescription(entityInfo.type, entityInfo.byteTypeId).ParseGameText();

        this.mainLbl.text = bodyStr;
    }
}
