/*
 * Starts the Galaxy SDK on Awake from inspector-set credentials, pumps it each frame in Update and
 * shuts it down in OnDestroy. A failed Init leaves isInitialized false, and Update and OnDestroy
 * then skip all SDK calls. Two helpers check whether the first DLC is installed and open its store
 * page in the overlay.
 */
using UnityEngine;
using Galaxy.Api;

public class GOGGalaxyWrapperManager : ResourceSingleton<GOGGalaxyWrapperManager>
{
    public string clientID;
    public string clientSecret;

    public ulong dlc1ProductId;
    public string dlc1ProductLink;

    bool isInitialized = false;

    void Awake()
    {
        try
        {
            Galaxy.Api.GalaxyInstance.Init(new InitParams(clientID, clientSecret));
        }
        catch (GalaxyInstance.Error e)
        {
            Debug.LogError("Failed to initialize GOG Galaxy: Error = " + e, this);
            return;
        }

        Debug.Log("Galaxy SDK was initialized", this);

        isInitialized = true;
    }

    protected override void OnDestroy()
    {
        if (!isInitialized)
            return;

        // In the editor, shutdown goes through ShutdownEx with parameters; player builds call
        // Shutdown directly.
        if (Application.isEditor)
            GalaxyInstance.ShutdownEx(new ShutdownParams(true));
        else
            GalaxyInstance.Shutdown(true);
    }

    void Update()
    {
        if (!isInitialized)
            return;

        // Called each frame so the SDK can dispatch its pending work and callbacks.
        GalaxyInstance.ProcessData();
    }

    public bool HasDLC1()
    {
        return Galaxy.Api.GalaxyInstance.Apps().IsDlcInstalled(dlc1ProductId);
    }

    public void OpenDLC1()
    {
        Galaxy.Api.GalaxyInstance.Utils().ShowOverlayWithWebPage(dlc1ProductLink);
    }
}
