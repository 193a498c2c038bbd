/*
 * Holds a client on a waiting screen during a resync. Update polls every frame and starts the
 * download once the network manager signals it and more than two seconds have passed since the
 * window opened. The progress bar goes from 0 to 1 with the download. A successful download hands
 * control to the core manager's client resync quit, while a failure shows the server's message in
 * the error group.
 */
using BestHTTP;
using MiroRix.Network;
using MiroRix.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

public class MultiplayerClientWaitingForResyncWindowParams : WindowParams
{
    /// <summary>
    /// Game id passed to the multiplayer manager's download.
    /// </summary>
    public string gameId;
}

public class MultiplayerClientWaitingForResyncWindow : ProjectRomeWindow
{
    public GameObject progressGrp;
    public TMPro.TextMeshProUGUI progressMessageLbl;
    public SlicedFilledImage progressImg;
    public GameObject errorGrp;
    public TMPro.TextMeshProUGUI errorLbl;

    MultiplayerClientWaitingForResyncWindowParams param;

    /// <summary>
    /// Time.time at open, used for the delay before downloading.
    /// </summary>
    float openTime;

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as MultiplayerClientWaitingForResyncWindowParams;

        openTime = Time.time;

        yield return base.ProcessOpen(parameters);
    }

    protected override void Update()
    {
        // Needs both the download flag and the delay. If the window opened at Time.time 10.0, the
        // download can start only once Time.time passes 12.0.
        if (GameNetworkManager.instance.shouldClientDownloadGame && Time.time - openTime > 2f)
        {
            DownloadGame(param.gameId);
        }
    }

    void DownloadGame(string gameId)
    {
        progressGrp.SetActive(true);
        progressImg.fillAmount = 0f;
        // Shows the progress group reset to 0 and tells the network manager the download has
        // started, then sends the request with this window's progress handler added to any
        // existing one.
        GameNetworkManager.instance.ClientResyncDownloadStarted();
        HTTPRequest request = ResourceSingleton<MultiplayerManager>.Instance.DownloadMultiplayerGame(gameId, OnDownloadComplete);
        request.OnProgress = (OnDownloadProgressDelegate)Delegate.Combine(request.OnProgress,
                               new BestHTTP.OnDownloadProgressDelegate(OnDownloadProgress));
        request.Send();
    }

    void OnDownloadProgress(HTTPRequest originalrequest, long uploaded, long uploadlength)
    {
        float percent = uploaded / (float)uploadlength;
        // The fill is the plain downloaded fraction, for example 250 of 1000 bytes gives 0.25.
        progressImg.fillAmount = percent;
    }

    void OnDownloadComplete(ServerResponse resp)
    {
        // A failed download shows its error here instead of going on to the resync quit.
        if (!resp.isSuccess)
        {
            errorGrp.SetActive(true);
            errorLbl.text = resp.message;
            return;
        }

        // On success the core manager takes over the resync quit, and nothing else happens in this
        // window.
        CoreManager.instance.QuitGameMultiplayerClientResync();
    }
}
