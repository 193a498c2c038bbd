/*
 * Shows how many of the player's residences have full, partial or empty energy satisfaction, with
 * a label and a canvas group for each state. The private Refresh reads the counts from
 * Player.me.residenceSatisfactionCounts keyed by SatisfactionState and passes them to the public
 * overload. That overload can also be called directly with the three counts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// The global widget that appears on the top of the screen and displays 
/// a breakdown of which people are satisfied/dissatisfied with energy
/// </summary>
public class GlobalResidenceBreakdownUI : BaseMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public CanvasGroup fullCan;
    public CanvasGroup partialCan;
    public CanvasGroup emptyCan;

    public TextMeshProUGUI fullLbl;
    public TextMeshProUGUI partialLbl;
    public TextMeshProUGUI emptyLbl;


    public void Init()
    {
    }

    /// <summary>
    /// Re-reads the counts every 0.6 s for as long as the coroutine runs.
    /// </summary>
    private IEnumerator RefreshCo()
    {
        while (true)
        {
            Refresh();

            yield return new WaitForSeconds(0.6f);
        }
    }

    private void Refresh()
    {
        // With no player, the labels and alphas keep their previous values.
        if(Player.me != null)
            Refresh(
                Player.me.residenceSatisfactionCounts[BuildingActiveNeedsData.SatisfactionState.Full],
                Player.me.residenceSatisfactionCounts[BuildingActiveNeedsData.SatisfactionState.Partial],
                Player.me.residenceSatisfactionCounts[BuildingActiveNeedsData.SatisfactionState.Empty]
            );
    }

    public void Refresh(int fullResidencesCount, int partialResidencesCount, int emptyResidencesCount)
    {
        // Any positive count shows its group at full opacity, and zero dims it to 0.3. For
        // example, counts 5, 0, 2 dim only the partial group.
        fullCan.alpha = fullResidencesCount > 0 ? 1 : 0.3f;
        partialCan.alpha = partialResidencesCount > 0 ? 1 : 0.3f;
        emptyCan.alpha = emptyResidencesCount > 0 ? 1 : 0.3f;

        fullLbl.text = fullResidencesCount.ToString();
        partialLbl.text = partialResidencesCount.ToString();
        emptyLbl.text = emptyResidencesCount.ToString();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

    }

    public void OnPointerExit(PointerEventData eventData)
    {
       
    }

    
}
