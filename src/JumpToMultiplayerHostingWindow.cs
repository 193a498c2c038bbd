/*
 * Skips the host setup screen and goes straight to uploading a hosted game using the user's stored
 * multiplayer settings. After the open finishes, a coroutine waits briefly, reconnects the network
 * with a fixed region string, and waits until the connection is initialised. It then calls Init on
 * the settings and opens the upload window.
 */
using System.Collections;
using MiroRix.Network;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JumpToMultiplayerHostingWindow : ProjectRomeWindow
{
    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        yield return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();
        StartCoroutine(RunProcessCo());
    }

    private IEnumerator RunProcessCo()
    {
        yield return new WaitForSeconds(0.2f);

        GameNetworkManager.instance.Disconnect();
        // Any existing connection is dropped before the network is initialised again.
        GameNetworkManager.instance.InitialiseNetwork("us");

        if (!GameNetworkManager.instance.IsConnectionInitialised())
        {
            while (!GameNetworkManager.instance.IsConnectionInitialised())
            {
                yield return null;
            }
        }
        

        // Init is called only after the connection is ready, and the settings are then passed to
        // the upload window.
        ProjectRomeUser.me.multiplayerGameSettings.Init();

        WindowManager.instance.OpenWindow<HostMultiplayerUploadingWindow>(new HostMultiplayerUploadingWindowParams()
        {
            multiplayerGameSettings = ProjectRomeUser.me.multiplayerGameSettings,
        });
    }

    #region UI Events

    /// <summary>
    /// Cancel only opens the main menu. It does not stop RunProcessCo.
    /// </summary>
    public void ClickCancel()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }
    #endregion
}
