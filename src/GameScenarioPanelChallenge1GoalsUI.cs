/*
 * Tracks research of every available tech by comparing the size of researchedTechHash with the
 * codex's available count. It listens to "meResearchedTech" between InitGame and UnInitGame and
 * redraws the label and bar on each event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioPanelChallenge1GoalsUI : BaseMonoBehaviour
{
    public GameObject progressGrp;
    public TextMeshProUGUI progressLbl;
    public Image widthBar;
    public GameObject completeGrp;

    public int maxWidth;

    public void Init()
    {
        Refresh();
    }

    public void InitGame()
    {
        UnityEngine.Debug.Log("GameScenarioPanelChallenge1GoalsUI.InitGame");
        GameEventAggregator.Listen(this, "meResearchedTech", Player_onBoatConstructionCompleted);
    }

    public void UnInitGame()
    {
        UnityEngine.Debug.Log("GameScenarioPanelChallenge1GoalsUI.UnInitGame");
        GameEventAggregator.StopListening(this, "meResearchedTech");
    }

    void Player_onBoatConstructionCompleted()
    {
        Refresh();
    }

    public void Refresh()
    {
        int tech = Player.me.researchedTechHash.Count;
        
        int techCount = Game.instance.codex.GetAvailableTechCount();
        // Completion needs exact equality, so a researched count that differs from the available
        // count in either direction stays incomplete.
        bool isComplete = tech == techCount;
        progressGrp.SetActive(!isComplete);
        completeGrp.SetActive(isComplete);
        progressLbl.text = "{0}/{1}".FormatString(tech, techCount);

        if (!isComplete)
        {
            // 3 of 12 gives 0.25, so the bar shows a quarter of maxWidth.
            float percentComplete = (float)tech / techCount;

            Vector2 newSize = widthBar.rectTransform.offsetMax;
            newSize.x = -maxWidth + (maxWidth * percentComplete);
            widthBar.rectTransform.offsetMax = newSize;
        }
    }
}
