/*
 * Pages through a list of tutorial texts: Init copies the texts and opens on page one, Draw fills
 * the body and counter and swaps the next button for the close button on the last page, and
 * ClickNext advances or closes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Full-screen tutorial overlay showing its texts one page at a time; the last page's click closes
/// it.
/// </summary>
public class TutorialDialogueOverlayPanelUI : BaseMonoBehaviour
{
    public TextMeshProUGUI bodyLbl;
    public TextMeshProUGUI pageLbl;
    public GameObject nextGrp;
    public GameObject closeGrp;

    private List<string> texts = new List<string>();
    private int pageIndex;

    public void InitGame()
    {
        texts.Clear();
        pageIndex = 0;
    }

    public void UnInitGame()
    {
        texts.Clear();
        gameObject.SetActive(false);
    }

    public void Init(List<string> texts)
    {
        this.texts.Clear();
        // Copied so later changes to the caller's list do not alter the pages.
        this.texts.AddRange(texts);
        pageIndex = 0;

        if (this.texts.Count == 0)
        {
            // An empty list keeps the overlay hidden, since Draw would index past the end.
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        Draw();
    }

    private void Draw()
    {
        bodyLbl.text = texts[pageIndex].ParseGameText();
        // Counts from one: index 0 of 3 pages reads "1/3".
        pageLbl.text = ReusableData.FormatString("{0}/{1}", pageIndex + 1, texts.Count);

        bool isLast = pageIndex >= texts.Count - 1;
        nextGrp.SetActive(!isLast);
        closeGrp.SetActive(isLast);
    }

    public void ClickNext()
    {
        if (pageIndex < texts.Count - 1)
        {
            pageIndex++;
            Draw();
        }
        else
        {
            ClickClose();
        }
    }

    public void ClickClose()
    {
        gameObject.SetActive(false);
    }
}
