/*
 * Pooled task-list row that calls Refresh every half second from a coroutine while it is active.
 * Deactivate stops that coroutine before the base deactivation, so a row returned to the pool
 * stops refreshing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameTaskListPanelRowUI : AssetPoolItem
{
    public TextMeshProUGUI mainLbl;
    public TextMeshProUGUI progressLbl;

    public Image widthBar;
    public int maxWidth;

    Coroutine refreshCo;

    public void Init(int targetTicks)
    {

    }

    public override void Activate()
    {
        base.Activate();
        refreshCo = StartCoroutine(RefreshCo());
    }

    public override void Deactivate()
    {
        if (refreshCo != null)
        {
            StopCoroutine(refreshCo);
        }
        refreshCo = null;
        base.Deactivate();
    }

    IEnumerator RefreshCo()
    {
        for (;;)
        {
            Refresh();
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void Refresh()
    {

    }
}
