/*
 * Lists existing save games in batches of up to 50 pooled rows and saves the current game under a
 * typed or picked name. Scrolling near the bottom draws the next batch. Rows whose metadata was
 * not ready at Init are queued and loaded one per frame by a coroutine. A save-list change event
 * either draws more rows or removes the row for a named file. Saving to a name that already exists
 * asks for confirmation first, and the write itself is handed to the saving window.
 */
using MiroRix.UI;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveGameWindow : ProjectRomeWindow
{
    public GameObject backgroundBlurGrp;

    public Transform contents;
    public TMP_InputField nameIpt;
    public GameObject emptyGrp;

    private List<SaveGameRowUI> rows = new List<SaveGameRowUI>();
    private Queue<SaveGameRowUI> queuedMetaRows = new Queue<SaveGameRowUI>();
    /// <summary>
    /// -1 means the files have not been counted yet. It is set once, on the first draw, and
    /// afterwards only goes down when a row is removed.
    /// </summary>
    private int totalCount = -1;
    private const int DRAW_INTERVAL = 50;

    protected override void Enable()
    {
        base.Enable();

        ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged += SaveGame_onSaveGamesChanged;
    }

    protected override void Disable()
    {
        base.Disable();

        ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged -= SaveGame_onSaveGamesChanged;
    }

    private void SaveGame_onSaveGamesChanged(string filename)
    {
        // A null filename leads to DrawSaveGames, which appends the next batch after the rows
        // already shown rather than rebuilding the list.
        if (filename == null)
        {
            DrawSaveGames();
        }
        else
        {
            int i = rows.Count;
            // Searches from the end, removes only the first match and returns it to the pool.
            // totalCount is lowered with it so the paging limit stays in step with the rows.
            while (i-- > 0)
            {
                var row = rows[i];
                if (string.Equals(row.saveGameFile.filename, filename))
                {
                    ResourceSingleton<AssetPoolManager>.Instance.ResetItem(row);
                    rows.RemoveAt(i);

                    totalCount--;
                    break;
                }
            }
        }
    }

    private void DoClose()
    {
        WindowManager.instance.OpenWindow<GameMenuWindow>();
    }

    private void DoSave()
    {
        // Only an empty name is ignored; a name of spaces still goes through to the save.
        if (nameIpt.text.Length == 0)
        {
            return;
        }

        DoSave(nameIpt.text);
    }

    private void DoSave(string saveName)
    {
        // Names are compared without extension and in lower case, so typing "MyColony" finds an
        // existing file called "mycolony" with any extension.
        SaveGameFile existingSave = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameFiles().Find(_saveGame => Path.GetFileNameWithoutExtension(_saveGame.filename).ToLower() == saveName.ToLower());
        if (existingSave != null)
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
            {
                message = LocalizationManager.GetTranslation("OverwriteConfirm").FormatString(saveName),
                yesAction = () =>
                {
                    WriteSave(saveName);
                }
            });
        }
        else
        {
            WriteSave(saveName);
        }
    }

    private void WriteSave(string saveName)
    {
        // This window only passes on the name; the saving window does the writing.
        WindowManager.instance.OpenWindow<SavingGameWindow>(new SavingGameWindowParams
        {
            saveName = saveName,
        });
    }

    void ClearRows()
    {
        // Rows go back to the pool, and both lists are emptied so they hold no rows that are back
        // in the pool.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SaveGameRowUI>();
        rows.Clear();
        queuedMetaRows.Clear();
    }

    void DrawSaveGames()
    {
        var saveGameFiles = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameFiles();

        if (totalCount == -1)
        {
            totalCount = saveGameFiles.Count;
        }

        emptyGrp.SetActive(totalCount == 0);

        int curCount = rows.Count;
        // Example: with totalCount 120, the first draw adds rows 0–49, the next 50–99, then 20
        // rows for 100–119, and after that drawCount is 0. Indexing into saveGameFiles assumes the
        // list still has at least totalCount entries in the same order.
        int drawCount = Mathf.Min(DRAW_INTERVAL, totalCount - rows.Count);
        for (int i = curCount; i < curCount + drawCount; ++i)
        {
            SaveGameFile saveGameFile = saveGameFiles[i];

            SaveGameRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<SaveGameRowUI>();
            // Init reports whether the row's metadata is already set; rows where it is not are
            // queued for ProcessMetasCo.
            bool hasInitMeta = row.Init(SaveGameRowUI.Mode.Save, saveGameFile, true, i);
            // Selecting a row copies its name into the input field; a click action and a double
            // click both save over that file.
            row.onSelect += Row_onSelect;
            row.onClickAction += RowOnClickAction;
            row.onDoubleClick += RowOnClickAction;

            row.Activate(contents);
            rows.Add(row);
            
            if(!hasInitMeta)
            {
                queuedMetaRows.Enqueue(row);
            }
        }

        // The metadata coroutine runs on CoreManager, not on this window.
        CoreManager.instance.StopCoroutine(ProcessMetasCo());
        CoreManager.instance.StartCoroutine(ProcessMetasCo());
    }
    
    void DrawMoreSaves()
    {
        if (rows.Count < totalCount)
        {
            DrawSaveGames();
        }
    }
    
    private void Row_onSelect(SaveGameFile saveGameFile)
    {
        nameIpt.text = Path.GetFileNameWithoutExtension(saveGameFile.filename);
    }

    private void RowOnClickAction(SaveGameFile saveGameFile)
    {
        DoSave(Path.GetFileNameWithoutExtension(saveGameFile.filename));
    }
    
    private IEnumerator ProcessMetasCo()
    {
        while(queuedMetaRows.Count > 0)
        {
            // Loads one row's metadata per frame so a large batch is spread over several frames.
            queuedMetaRows.Dequeue().LoadMeta();
            yield return null;
        }
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // The blur background is used only when the window is opened during gameplay.
        backgroundBlurGrp.SetActive(CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY);
        DrawSaveGames();
        return base.ProcessOpen(parameters);
    }

    protected override IEnumerator ProcessClose()
    {
        CoreManager.instance.StopCoroutine(ProcessMetasCo());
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

    protected override void Update()
    {
        base.Update();
        
        // Enter saves only while this is the current window and the name field has focus.
        if(isEnabled && WindowManager.instance.GetCurrentWindow() == this)
        {
            GameObject currentSelectedGO = EventSystem.current.currentSelectedGameObject;
            if(currentSelectedGO == nameIpt.gameObject)
            {
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    DoSave();
                }
            }
        }
    }
    
    public void ClickClose()
    {
        DoClose();
    }
    
    public void ClickSave()
    {
        DoSave();
    }
    
    void ScrollValChanged(Vector2 val)
    {
        // A vertical position below 0.02 means the view is almost at the bottom, so the next batch
        // is drawn.
        if(val.y < 0.02f)
        {
            DrawMoreSaves();
        }
    }

    public void OnScrollValChanged(Vector2 val)
    {
        ScrollValChanged(val);
    }
}
