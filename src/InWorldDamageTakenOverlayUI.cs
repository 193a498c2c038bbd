/*
 * Shows a floating "-N" damage label at a world position for 240 ticks, placed and timed by the
 * rising-overlay base.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InWorldDamageTakenOverlayUI : InWorldRisingOverlayBaseUI
{
    public RawImage iconImg;
    public TextMeshProUGUI amountLbl;
    int damage;

    public void Init(int damage, Vector3 pos)
    {
        amountLbl.text = "-" + damage;
        SetPosition(pos);
        SetDurationTicks(240);
    }
}
