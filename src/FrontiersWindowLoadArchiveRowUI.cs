/**
 * 
 *  ProjectRomePublic
 *  FrontiersWindowLoadArchiveRowUI.cs
 *  
 */

using System;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class FrontiersWindowLoadArchiveRowUI : AssetPoolItem
{
    public GameObject           loadGrp;
    public GameObject           loadingGrp;

    public event Action         onClickLoad;

    /// <summary>
    /// Resets the row to its clickable state, with the load button shown and the loading indicator
    /// hidden.
    /// </summary>
    public void Init()
    {
        loadGrp.SetActive(true);
        loadingGrp.SetActive(false);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        // Subscribers are dropped so that a pooled row reused later doesn't call an earlier
        // handler.
        onClickLoad = null;
    }

    private void DoLoad()
    {
        // The load button is hidden before the event fires.
        loadGrp.SetActive(false);

        onClickLoad?.Invoke();
    }

    public void ClickLoad()
    {
        DoLoad();
    }
}
