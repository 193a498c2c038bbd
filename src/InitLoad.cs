/*
 * Startup scene hook that hands control to CustomSceneManager once the scene starts.
 */
using UnityEngine;
using Steamworks;

public class InitLoad : BaseMonoBehaviour {

    void Start()
    {
        ResourceSingleton<CustomSceneManager>.Instance.StartInitLoad();
    }
}
