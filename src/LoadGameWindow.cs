/*
 * Lists save games in pages of DRAW_INTERVAL pooled rows, loads each row's metadata one row per
 * frame, and loads the chosen save when the window closes. DrawSaveGames appends the next page
 * after the rows already shown, and scrolling low enough calls DrawMoreSaves while rows remain.
 * Rows whose Init reports no metadata are queued and drained by ProcessMetasCo on CoreManager,
 * which is restarted after each page and stopped on close. Params decide where closing returns to
 * and whether network filtering applies. A change to a single file removes that row and lowers
 * totalCount.
 */
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using MiroRix.Network;

public class LoadGameWindow : ProjectRomeWindow
{
    public GameObject backgroundBlurGrp;
    public Button deleteAllBtn;
    public Transform contents;
    public GameObject emptyGrp;


    List<SaveGameRowUI> rows = new List<SaveGameRowUI>();
    Queue<SaveGameRowUI> queuedMetaRows = new Queue<SaveGameRowUI>();
    Coroutine processMetasCo;


    /// <summary>
    /// Only assigned here, so every load or quit from this window passes true.
    /// </summary>
    bool isForceSandbox = true;


    public class Params : WindowParams
    {
        public SourceType sourceType;
        public FilterMode filterMode;


        //-- How window filters out the corrupted files
        //--(ex: incompatible version, firsthalf save game format)
        public enum FilterMode
        {
            Default,    //all valid game to load
            Network     //only network save DevelopmentMode.serverFastLoad enabled, includes specific version
        }
    }

    public enum SourceType
    {
        Default,
        MultiplayerDefault,
        MultiplayerCoop
    }


    #region private
    protected override void Enable()
    {
        base.Enable();

        DevTools.onToggled += DevTools_onToggled;
        ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged += SaveGame_onSaveGamesChanged;
    }

    protected override void Disable()
    {
        base.Disable();

        DevTools.onToggled -= DevTools_onToggled;
        ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged -= SaveGame_onSaveGamesChanged;
    }

    private void DevTools_onToggled(bool isOn)
    {
        // The delete-all button is visible only while dev tools are on; ProcessOpen syncs it on
        // open.
        deleteAllBtn.gameObject.SetActive(isOn);
    }


    private void DoClose()
    {
        // During gameplay, closing returns to the game menu whatever the params say.
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
        {
            WindowManager.instance.OpenWindow<GameMenuWindow>();

            return;
        }

        // param is null when the window was opened without Params, and then the main menu is used.
        if (param != null)
        {
            if (param.sourceType == SourceType.MultiplayerDefault)
            {
                WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
                return;
            }

            if (param.sourceType == SourceType.MultiplayerCoop)
            {
                WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams { mode = PlayScenario3Window.Mode.MPCoop1 });
                return;
            }
        }


        WindowManager.instance.OpenWindow<MainMenuWindow>();


    }
    private void DoDeleteAll()
    {
        ResourceSingleton<SaveGameManager>.Instance.DeleteAllSaveGames();
    }

    private void SaveGame_onSaveGamesChanged(string filename)
    {
        // With a null filename the whole set changed, and DrawSaveGames continues from the current
        // rows.Count.
        if (filename == null)
        {
            DrawSaveGames();
        }
        else
        {//single session change
            int count = rows.Count;
            // The backward scan keeps RemoveAt from shifting entries not yet visited; only the
            // first match is removed.
            while (count-- > 0)
            {
                if (string.Equals(rows[count].saveGameFile.filename, filename))
                {
                    ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rows[count]);
                    rows.RemoveAt(count);
                    // Keeps totalCount in step with the files left, so paging does not index past
                    // the list.
                    totalCount--;
                    break;
                }
            }
        }
    }

    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SaveGameRowUI>();
        rows.Clear();
        queuedMetaRows.Clear();
    }

    /// <summary>
    /// -1 means unset; it is taken from the file count on the first draw only and afterwards only
    /// lowered.
    /// </summary>
    int totalCount = -1;
    void DrawSaveGames()
    {
        var saveGames = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameFiles(); //sorted already!
        if(totalCount == -1 ) totalCount = saveGames.Count;

        emptyGrp.SetActive(totalCount == 0);

        int start = rows.Count;
        // Example with 120 saves: the first call draws 0–49, the next 50–99, then min(50, 20) = 20
        // draws 100–119, after which DrawMoreSaves stops because rows.Count equals totalCount.
        int size = Mathf.Min(DRAW_INTERVAL, totalCount- rows.Count);
        for (int i = start; i < (start + size); i++)
        {
            SaveGameFile saveGameFile = saveGames[i];

            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<SaveGameRowUI>();
            // The final argument is true only in Network filter mode; Init returns whether the
            // metadata is already available.
            bool hasMeta = row.Init(SaveGameRowUI.Mode.Load, saveGameFile, true, i, param != null && param.filterMode == Params.FilterMode.Network);
            row.onClickAction += Row_onClick;
            row.onDoubleClick += Row_onClick;
            row.Activate(contents);
            rows.Add(row);

            //-- meta might be already loaded
            if(hasMeta == false)
            {
               queuedMetaRows.Enqueue(row);
            }
        }

        // Only one metadata coroutine runs; it is stopped on CoreManager, which started it,
        // because Unity requires that.
        if (processMetasCo != null) CoreManager.instance.StopCoroutine(processMetasCo);
        processMetasCo = CoreManager.instance.StartCoroutine(ProcessMetasCo());

    }


    private const int DRAW_INTERVAL = 50;
    void DrawMoreSaves()
    {
        if(rows.Count < totalCount)
        {
            DrawSaveGames();
        }
    }

    

    private void Row_onClick(SaveGameFile saveGameFile)
    {
        // Loading is deferred into the close callback: during gameplay it quits into the save,
        // otherwise it loads it directly.
        SetCloseFunc(() => {

            if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
            {
                CoreManager.instance.QuitGame(saveGameFile, isForceSandbox);
            }
            else
            {
                CoreManager.instance.LoadGame(saveGameFile, isForceSandbox);
            }

        });


        CloseSelf();
    }


    private IEnumerator ProcessMetasCo()
    {
        while(queuedMetaRows.Count > 0)
        {
            // One metadata load per frame spreads the cost across frames.
            queuedMetaRows.Dequeue().LoadMeta();

            yield return null;
        }
    }




    private Params param;


    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        // The as-cast gives null for any other WindowParams type.
        param = parameters as Params;

        // The background blur is shown only over a running game.
        backgroundBlurGrp.SetActive(CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY);

        DrawSaveGames();

        DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);

        return base.ProcessOpen(parameters);

    }

    protected override IEnumerator ProcessClose()
    {
        // Stops pending metadata loads so they do not run after the window closes.
        if (processMetasCo != null) CoreManager.instance.StopCoroutine(processMetasCo);
        return base.ProcessClose();
    }


    public override void FinaliseDestroy()
    {
        ClearRows();
        base.FinaliseDestroy();
    }


    protected override void OnRightClick()
    {
        DoClose();
    }

    private void ScrollValChanged(Vector2 val)
    {
        // A vertical value below 0.02 draws the next page.
        if( val.y < 0.02f)
        {
            DrawMoreSaves();
        } 
     
    }
    #endregion



    #region ButtonEvents
    public void ClickClose()
    {
        DoClose();
    }
    public void ClickDeleteAll()
    {
        DoDeleteAll();
    }


    public void OnScrollValChanged(Vector2 val)
    {
        ScrollValChanged(val);
    }
    #endregion
}
