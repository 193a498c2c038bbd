/*
 * Pops up a list of human players' requested game speeds whenever the network reports that
 * requests changed, and hides itself while all requests agree. InitGame subscribes to that event
 * and starts hidden; UnInitGame unsubscribes. On each change it clears every pooled request row
 * and compares the requested speed indices. If they differ, it builds one row per non-AI player
 * and may flash the animator.
 */
using MiroRix.Network;
using DarkTonic.MasterAudio;
using UnityEngine;

public class GameSpeedWidgetMultiplayerSpeedRequestsUI : BaseMonoBehaviour
{
    public Animator animator;
    public Transform rowHolderTfm;

    [SoundGroup]
    public string updateSFX;

    public void InitGame()
    {
        GameEventAggregator.Listen<bool>(this,
            "NETWORK_SPEED_REQUESTS_CHANGED",
            RefreshRequests);

        gameObject.SetActive(false);
    }

    public void UnInitGame()
    {
        GameEventAggregator.StopListening(this,
            "NETWORK_SPEED_REQUESTS_CHANGED");
    }

    private void RefreshRequests(bool shouldTrigger)
    {
        DrawRows(shouldTrigger);
    }

    private void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance
            .ResetItems<GameSpeedWidgetMultiplayerSpeedRequestsRowUI>();
    }

    private void DrawRows(bool shouldTrigger)
    {
        ClearRows();

        // Determine if everyone requested the same
        var speedRequests = GameNetworkManager.instance.GetRequestedSpeeds();
        var areAllSameValue = true;
        var speedIndex = -1;
        // The first value seeds speedIndex, and the loop stops at the first mismatch. An empty set
        // counts as all the same. For requests {2, 2, 3}, the third entry ends the loop with
        // areAllSameValue false.
        foreach (var kv in speedRequests)
        {
            if (speedIndex == -1)
            {
                speedIndex = kv.Value;
            }
            else if (speedIndex != kv.Value)
            {
                areAllSameValue = false;
                break;
            }
        }

        // abort on everyone's the same
        if (areAllSameValue)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        foreach (var player in Game.instance.playerManager.players)
        {
            if (player.IsAI())
            {
                continue;
            }

            var rowUI = ResourceSingleton<AssetPoolManager>.Instance
                .Get<GameSpeedWidgetMultiplayerSpeedRequestsRowUI>();
            // Indexing by uid expects every non-AI player to have an entry in the request
            // dictionary.
            rowUI.Init(player.name, player.IsMe(), speedRequests[player.uid]);
            rowUI.Activate(rowHolderTfm);
        }

        if (shouldTrigger)
        {
            animator.SetTrigger("Flash");
        }
    }

    public void TriggerSFX()
    {
        MasterAudio.PlaySoundAndForget(updateSFX);
    }
}
