/*
 * Runs startup scene loading as a singleton. StartInitLoad calls Finish, which unloads any splash
 * scene recorded in splashMode, stops the tracked coroutines and starts LoadCoreCo. LoadCoreCo
 * adds the Loading scene and waits for LoadingManager to register itself. It then adds the Audio,
 * UI and Core scenes where their singletons are missing, waits for the loading fade and hands over
 * to CoreManager.CompleteInit. LoadCo plays two splash scenes in turn, and CustomUpdateCo skips to
 * Finish on any key press.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class CustomSceneManager : ResourceSingleton<CustomSceneManager>
{
    /// <summary>
    /// Records which splash scene is loaded, so Finish knows which one to unload.
    /// </summary>
    private enum SplashMode
    {
        None,
        Mirorix,
        Sylano
    }
    public const string PP_HAS_CHANGED_TO_NON_EXCLUSIVE = "ppHasChangedToNonExclusive3";
    public const string PP_CURSOR_CONSTRAINED = "ppCursorConstrained3";

#region Unity Callbacks

    private SplashMode splashMode;
    private Coroutine loadCo;
    private Coroutine customUpdateCo;

    private void Start()
    {
        Debug.Log("InitLoad - [-1]" + Time.realtimeSinceStartup.ToString());

        Application.targetFrameRate = 60;

        // The cursor is confined only when the stored preference is exactly 1; a missing
        // preference counts as 0.
        Cursor.lockState = PlayerPrefs.GetInt(PP_CURSOR_CONSTRAINED, 0) == 1 ? CursorLockMode.Confined : CursorLockMode.None;
        Debug.LogFormat("InitLoad - [-1] PP_CURSOR_CONSTRAINED: {0}", PlayerPrefs.GetInt(PP_CURSOR_CONSTRAINED, 0));
        Debug.LogFormat("InitLoad - [-1] Cursor.lockState: {0}", Cursor.lockState);
    }

#endregion

    /// <summary>
    /// Goes straight to Finish; with splashMode still None, no splash scene is unloaded.
    /// </summary>
    public void StartInitLoad()
    {
        Finish();
    }

    /// <summary>
    /// Each splash is added additively, held for three seconds and fully unloaded before the next
    /// one loads. splashMode is updated at each step so an early Finish unloads the right scene.
    /// </summary>
    private IEnumerator LoadCo()
    {
        Debug.Log("InitLoad - [1]" + Time.realtimeSinceStartup.ToString());

        yield return null;

        Debug.Log("InitLoad - [2]" + Time.realtimeSinceStartup.ToString());

        splashMode = SplashMode.Mirorix;
        SceneManager.LoadScene("SplashMirorix", LoadSceneMode.Additive);

        Debug.Log("InitLoad - [3]" + Time.realtimeSinceStartup.ToString());

        // For Mirorix
        yield return new WaitForSeconds(3f);

        Debug.Log("InitLoad - [4]" + Time.realtimeSinceStartup.ToString());

        //unload current
        AsyncOperation unloadAsync = SceneManager.UnloadSceneAsync("SplashMirorix");

        while (!unloadAsync.isDone)
        {
            yield return null;
        }

        splashMode = SplashMode.Sylano;
        SceneManager.LoadScene("SplashSylano", LoadSceneMode.Additive);

        // For Mode 7
        yield return new WaitForSeconds(3f);

        Debug.Log("InitLoad - [5]" + Time.realtimeSinceStartup.ToString());

        //unload current
        unloadAsync = SceneManager.UnloadSceneAsync("SplashSylano");

        while (!unloadAsync.isDone)
        {
            yield return null;
        }

        splashMode = SplashMode.None;
        Debug.Log("InitLoad - [6]" + Time.realtimeSinceStartup.ToString());

        SceneManager.UnloadSceneAsync("InitLoad");

        Finish();
    }

    /// <summary>
    /// Can run mid-splash; it unloads the current splash and stops the splash coroutines before
    /// core loading starts.
    /// </summary>
    private void Finish()
    {
        switch (splashMode)
        {
            case SplashMode.Mirorix:
                SceneManager.UnloadSceneAsync("SplashMirorix");
                break;
            case SplashMode.Sylano:
                SceneManager.UnloadSceneAsync("SplashSylano");
                break;
        }

        if(loadCo != null)
        {
            StopCoroutine(loadCo);
        }

        if (customUpdateCo != null)
        {
            StopCoroutine(customUpdateCo);
        }

        StartCoroutine(LoadCoreCo());
    }

    private IEnumerator LoadCoreCo()
    {
        PlayerPrefs.GetInt(PP_HAS_CHANGED_TO_NON_EXCLUSIVE, 0);

        yield return null;

        SceneManager.LoadScene("Loading", LoadSceneMode.Additive);

        // LoadingManager sets instance in its Start, so this waits until the Loading scene is live
        // before its fade is used.
        while (LoadingManager.instance == null)
        {
            yield return null;
        }

        Debug.Log("InitLoad - [8]" + Time.realtimeSinceStartup.ToString());

        float mark1 = Time.realtimeSinceStartup;

        // We need to load in our instanced singletons

        AsyncOperation async;
        // Each singleton scene is loaded only when its instance is missing, and the wait on isDone
        // keeps the loads in order.
        if (AudioManager.instance == null)
        {
            async = SceneManager.LoadSceneAsync("Audio", LoadSceneMode.Additive);

            while (!async.isDone)
            {
                yield return null;
            }
        }

        Debug.Log("InitLoad - Audio took: " + (Time.realtimeSinceStartup - mark1).ToString());

        mark1 = Time.realtimeSinceStartup;

        if (UIManager.instance == null)
        {
            async = SceneManager.LoadSceneAsync("UI", LoadSceneMode.Additive);
            while (!async.isDone)
            {
                yield return null;
            }
        }

        Debug.Log("InitLoad - UI took: " + (Time.realtimeSinceStartup - mark1).ToString());

        mark1 = Time.realtimeSinceStartup;

        // This load is not awaited; the loop below waits for CoreManager.hasLoaded instead, which
        // stays false until Core reports itself ready.
        if (CoreManager.instance == null)
        {
            SceneManager.LoadSceneAsync("Core", LoadSceneMode.Additive);
        }

        while (!CoreManager.hasLoaded)
        {
            yield return null;
        }

        Debug.Log("InitLoad - Core took: " + (Time.realtimeSinceStartup - mark1).ToString());

       

        // The Loading scene is unloaded only after its fade-out completes, and initialisation
        // finishes after that.
        yield return StartCoroutine(LoadingManager.instance.CompleteCo());

        SceneManager.UnloadSceneAsync("Loading");

        CoreManager.instance.CompleteInit();

        Debug.Log("InitLoad - [9]" + Time.realtimeSinceStartup.ToString());
    }

    /// <summary>
    /// Polls input every frame and calls Finish on each frame a key is held.
    /// </summary>
    private IEnumerator CustomUpdateCo()
    {
        while(true)
        {
            if(Input.anyKey)
            {
                Finish();
            }

            yield return null;
        }
    }
}
