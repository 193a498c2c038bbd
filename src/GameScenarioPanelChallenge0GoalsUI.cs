/*
 * Tracks a goal of owning a number of boats of one type. Init stores the type and target, and
 * InitGame and UnInitGame subscribe and unsubscribe from boat-construction-complete events.
 * Refresh recounts the finished boats of that type, writes the title and an n/target label, and
 * either resizes the bar or shows the complete group.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioPanelChallenge0GoalsUI : BaseMonoBehaviour
{
    public TextMeshProUGUI boatNameLbl;
    public GameObject progressGrp;
    public TextMeshProUGUI progressLbl;
    public Image widthBar;
    public GameObject completeGrp;

    /// <summary>
    /// Full bar width in pixels, set in the inspector.
    /// </summary>
    public int maxWidth;

    BoatID boatTypeId;
    int targetAmount;

    public void Init(BoatID boatTypeId, int targetAmount)
    {
        this.boatTypeId = boatTypeId;
        this.targetAmount = targetAmount;

        Refresh();
    }

    public void InitGame()
    {
        GameEventAggregator.Listen(this, "meBoatConstructionComplete", Player_onBoatConstructionCompleted);
    }

    public void UnInitGame()
    {
        GameEventAggregator.StopListening(this, "meBoatConstructionComplete");
    }

    void Player_onBoatConstructionCompleted()
    {
        Refresh();
    }

    public void Refresh()
    {
        // The plural boat name is used only when the target is above one.
        boatNameLbl.text = LocalizationManager.GetTranslation("VictoryCondition_BoatConstruction").FormatString(targetAmount, targetAmount > 1 ? Lexicon.GetPluralName(boatTypeId) : Lexicon.GetName(boatTypeId));

        // The count is rebuilt from the boat list on every Refresh instead of being incremented
        // per event.
        int currentAmount = 0;
        for(int i = 0; i < Player.me.boats.Count; i++)
        {
            Boat boat = Player.me.boats[i];
            // Boats under construction do not count toward the goal.
            if (boat.typeId == boatTypeId && boat.state != Boat.State.UNDER_CONSTRUCTION)
            {
                currentAmount++;
            }
        }

        bool isComplete = currentAmount >= targetAmount;
        progressGrp.SetActive(!isComplete);
        completeGrp.SetActive(isComplete);
        progressLbl.text = "{0}/{1}".FormatString(currentAmount, targetAmount);

        if (!isComplete)
        {
            // 2 of 5 gives 0.4; with maxWidth 200, offsetMax.x becomes -200 + 80 = -120.
            float percentComplete = (float)currentAmount / targetAmount;

            Vector2 newSize = widthBar.rectTransform.offsetMax;
            newSize.x = -maxWidth + (maxWidth * percentComplete);
            widthBar.rectTransform.offsetMax = newSize;
        }
    }
}
