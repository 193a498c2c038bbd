/*
 * Activates the base panel with a fixed one-second delay, ignoring the delay passed in, then
 * redraws.
 */
using UnityEngine;
using TMPro;

public class GameTaskListPanelUI : CorePanelUI
{
    public Transform rows;

    public override void Activate(float customRefreshDelay = -1)
    {
        base.Activate(1f);

        Redraw();
    }

    void Redraw()
    {

    }
}
