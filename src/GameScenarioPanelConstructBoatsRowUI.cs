/*
 * A pooled row for a construct-boats victory goal. Its event listening is tied to pool activation,
 * so only rows in use react to "meBoatCreated". Refresh counts every boat of the target type in
 * Player.me.boats, whatever its state, and shows n/target with either a bar or the complete group.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioPanelConstructBoatsRowUI : AssetPoolItem
{
    public TextMeshProUGUI boatNameLbl;
    public GameObject progressGrp;
    public TextMeshProUGUI progressLbl;
    public Image widthBar;
    public GameObject completeGrp;

    public int maxWidth;

    BoatID boatTypeId;
    int targetAmount;

    public void Init(ScenarioVictoryConstructBoatsInfo constructBoatsInfo)
    {
        this.boatTypeId = constructBoatsInfo.boatTypeId;
        this.targetAmount = constructBoatsInfo.amount;

        Refresh();
    }

    public override void Activate()
    {
        base.Activate();

        // Subscribes after the base activation and unsubscribes before the base deactivation, so
        // the listener exists only while the row is active.
        GameEventAggregator.Listen<Building>(this, "meBoatCreated", Player_onBoatConstructionCompleted);
    }

    public override void Deactivate()
    {
        GameEventAggregator.StopListening(this, "meBoatCreated");
        base.Deactivate();
    }

    /// <summary>
    /// The Building argument is ignored; Refresh recounts from the boat list.
    /// </summary>
    void Player_onBoatConstructionCompleted(Building obj)
    {
        Refresh();
    }

    public void Refresh()
    {
        boatNameLbl.text = LocalizationManager.GetTranslation("VictoryCondition_BoatConstruction").FormatString(targetAmount, targetAmount > 1 ? Lexicon.GetPluralName(boatTypeId) : Lexicon.GetName(boatTypeId));

        int currentAmount = 0;
        for (int i = 0; i < Player.me.boats.Count; i++)
        {
            Boat boat = Player.me.boats[i];
            if (boat.typeId == boatTypeId)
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
            // 1 of 4 gives 0.25; with maxWidth 200, offsetMax.x becomes -150.
            float percentComplete = (float)currentAmount / targetAmount;

            Vector2 newSize = widthBar.rectTransform.offsetMax;
            newSize.x = -maxWidth + (maxWidth * percentComplete);
            widthBar.rectTransform.offsetMax = newSize;
        }
    }
}
