/*
 * Shows a building's current blessing: its boost as a percentage label and its remaining time as a
 * fill bar plus a day count. Init drops any earlier subscription, then for a building with
 * blessing receiver data subscribes to its change event and shows the panel; otherwise it hides
 * it. The change event refreshes only the boost label, while CustomUpdate recomputes visibility,
 * fill and days from the game tick. UnInit must run before the component is reused so the handler
 * leaves the old building.
 */
using System;
using I2.Loc;
using UnityEngine;

public class EntityInfo2BlessingUI : BaseMonoBehaviour
{
    public TMPro.TextMeshProUGUI timeLeftLbl;
    public SlicedFilledImage timeLeftImg;
    public TMPro.TextMeshProUGUI blessingDescrLbl;

    Entity entity;

    BuildingBlessingReceiverData blessingReceiverData;
    /// <summary>
    /// Tracks the visibility last set through SetIsOn, so CustomUpdate calls SetActive only when it
    /// changes.
    /// </summary>
    private bool currentIsOn;

    public void Init(Entity entity, EntityInfo2PanelUI.Section section)
    {
        // Unsubscribes from the previous building first, so switching entities never leaves a
        // stale handler attached.
        UnInit();
        this.entity = entity;
        if (entity.type == EntityInfo.Type.BUILDING)
        {
            timeLeftImg.color = entity.ownerData.owner.colourId.ToColour1();

            blessingReceiverData = ((Building)entity).blessingReceiverData;
            if (blessingReceiverData != null)
            {
                RefreshBlessing();
                blessingReceiverData.onBlessingChanged += BlessingReceiverDataOnonBlessingChanged;
                SetIsOn(isOn:true);
            }
            else
            {
                SetIsOn(isOn:false);
            }
        }
        else
        {
            SetIsOn(isOn:false);
        }
    }

    private void SetIsOn(bool isOn)
    {
        currentIsOn = isOn;
        gameObject.SetActive(currentIsOn);
    }

    void BlessingReceiverDataOnonBlessingChanged(bool obj)
    {
        RefreshBlessing();
    }

    public void UnInit()
    {
        if (entity != null)
        {
            // Mirrors the Init condition, so the handler is removed only from the data it was
            // added to.
            if (entity.type == EntityInfo.Type.BUILDING && blessingReceiverData != null)
            {
                blessingReceiverData.onBlessingChanged -= BlessingReceiverDataOnonBlessingChanged;
            }
        }
        entity = null;
    }

    void RefreshBlessing()
    {
        BuildingBlessingReceiverData descr = ((Building)entity).blessingReceiverData;
        if (descr == null)
        {
            gameObject.SetActive(value:false);
            return;
        }
        // A boost of 0.15 gives 15 and the label "+ 15%".
        blessingDescrLbl.text = ReusableData.FormatString("+ {0}%", Mathf.RoundToInt(descr.boost * 100));
    }

    public void CustomUpdate()
    {
        if (entity.type != EntityInfo.Type.BUILDING)
        {
            return;
        }

        bool isOn = false;
        BuildingBlessingReceiverData descr = ((Building)entity).blessingReceiverData;
        // Strictly greater: on the tick equal to endTick the blessing counts as over and the panel
        // hides.
        if (descr != null && descr.endTick > Game.instance.gameTick)
        {
            isOn = true;
        }

        if (isOn != currentIsOn)
        {
            SetIsOn(isOn);
        }

        if (!isOn)
            return;

        var blessingTimeLeft = descr.endTick - Game.instance.gameTick;
        // Casting the denominator makes the division floating point; with startTick 100, endTick
        // 300 and gameTick 250, 50 ticks remain and the fill is 50 / 200 = 0.25.
        float fillDaysLeft = blessingTimeLeft / (float) (descr.endTick - descr.startTick);
        timeLeftImg.fillAmount = fillDaysLeft;
        timeLeftLbl.text = ReusableData.FormatString("{0} {1}", blessingTimeLeft.ToGameDays().ToString("0.0"),
                                                    LocalizationManager.GetTranslation("Days"));
    }
}
