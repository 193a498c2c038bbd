/*
 * A draggable panel that shows the parsed description text for a help type. It is optionally
 * reparented under a given transform and is hidden when closed.
 */
using UnityEngine;
using TMPro;

public class HelpPanelUI : DraggablePanel
{
    public TextMeshProUGUI bodyLbl;

    public void Init(Lexicon.HelpType helpType, Transform parentTransform = null)
    {
        bodyLbl.text = Lexicon.GetDescription(helpType).ParseGameText();

        if (parentTransform != null)
        {
            this.transform.SetParent(parentTransform);

            // Zeroing the local position after reparenting places the panel at the new parent's
            // origin.
            this.transform.localPosition = Vector3.zero;
        }

        this.gameObject.SetActive(true);
    }

    public override void Close()
    {
        base.Close();
        this.gameObject.SetActive(false);
    }

    public void ClickClose()
    {
        Close();
    }
}
