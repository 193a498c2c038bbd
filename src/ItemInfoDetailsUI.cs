/*
 * Fills one label with game text for the chosen item or category; the item id wins, and with both
 * _NONE the label is left as it was.
 */
using UnityEngine;
using TMPro;

public class ItemInfoDetailsUI : ItemInfoSubPanelUI
{
    public TextMeshProUGUI detailsLbl;

    public void Init(ItemID itemTypeId, Item.Category itemCategory)
    {
        if (itemTypeId != ItemID._NONE)
        {
            detailsLbl.text = Lexicon.GetFullDescription(EntityInfo.Type.RESOURCE, (byte)itemTypeId).ParseGameText();
        }
        else if (itemCategory != Item.Category._NONE)
        {
            // A category shows its own description, then each item's full description, with every
            // entry followed by a blank line.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(Lexicon.GetDescription(itemCategory));
            sb.AppendLine();
            sb.AppendLine();

            foreach (ItemID res in Game.instance.codex.GetItemsByCategory(itemCategory))
            {                
                sb.Append(Lexicon.GetFullDescription(res));
                sb.AppendLine();
                sb.AppendLine();
            }
            detailsLbl.text = sb.ToString().ParseGameText();
        }

    }
}
