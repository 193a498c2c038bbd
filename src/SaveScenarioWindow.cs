/*
 * Lists scenario maps and saves the scenario being edited under a typed or selected name. User
 * scenarios are listed newest-modified first. In the editor the view type can be stepped to core
 * categories, which lists built-in scenarios of the matching type and also picks the directory a
 * save is written to. Before saving it checks whether the target file exists and asks before
 * overwriting. The write itself is done by the saving window, which is opened from this window's
 * close callback. Rows come from a shared pool that is reset before every redraw.
 */
using MiroRix.UI;
using I2.Loc;
using System;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveScenarioWindow : ProjectRomeWindow
{
    public Transform contents;
    public TMP_InputField nameIpt;
    public GameObject viewTypeFilterGrp;
    public TextMeshProUGUI viewTypeFilterLbl;
    public GameObject keepWorkshopIdGrp;
    public Toggle keepWorkshopIdTgl;
    public TextMeshProUGUI emptyLbl;
    
    /// <summary>
    /// Decides both which rows are listed and which scenario type a save is written as; it changes
    /// only through ChangeViewType.
    /// </summary>
    private ScenarioManager.ViewType currentViewType;

    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SaveScenarioRowUI>();
    }

    void DrawScenarioRows()
    {
        // All pooled scenario rows from the previous draw are returned before new ones are taken.
        ClearRows();

        if (currentViewType == ScenarioManager.ViewType.User)
        {
            var filteredScenarioGames = ResourceSingleton<ScenarioManager>.Instance.GetUserScenarios();
        
            //Sort by time modified
            filteredScenarioGames.Sort((game1, game2) => game2.modifiedTimestamp.CompareTo(game1.modifiedTimestamp));

            emptyLbl.gameObject.SetActive( filteredScenarioGames.Count == 0 );
            for (int i=0; i<filteredScenarioGames.Count; ++i)
            {
                ScenarioGame game = filteredScenarioGames[i];

                // The entry whose filename is exactly "_last_tested" is never listed.
                if (string.Equals(game.filename, "_last_tested"))
                {
                    continue;
                }

                SaveScenarioRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<SaveScenarioRowUI>();
                row.Init(game);
                row.onSelect += RowOnonSelect;
                row.onOverwrite += RowOnonOverwrite;
                row.onDelete += RowOnonDelete;
                row.Activate(contents);
            }
        }
        else
        {
            // Each core view type maps to the scenario type of the same name; any view type not
            // named here falls back to User.
            var scenarioGameType = currentViewType switch
            {
                ScenarioManager.ViewType.Core => ScenarioGame.Type.Core,
                ScenarioManager.ViewType.Core_DLC1 => ScenarioGame.Type.Core_DLC1,
                ScenarioManager.ViewType.Core_Multiplayer_Coop1 => ScenarioGame.Type.Core_Multiplayer_Coop1,
                ScenarioManager.ViewType.Core_Multiplayer => ScenarioGame.Type.Core_Multiplayer,
                ScenarioManager.ViewType.Core_Multiplayer_DLC1 => ScenarioGame.Type.Core_Multiplayer_DLC1,
                _ => ScenarioGame.Type.User
            };
            // Core scenarios are filtered to the selected type. The empty label is not updated in
            // this branch, so it keeps whatever state it last had.
            var scenarioGames = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios();
            for (int x=0; x<scenarioGames.Count; ++x)
            {
                ScenarioGame game = scenarioGames[x];
                if (game.type != scenarioGameType)
                {
                    continue;
                }

                SaveScenarioRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<SaveScenarioRowUI>();
                row.Init(game);
                row.onSelect += RowOnonSelect;
                row.onOverwrite += RowOnonOverwrite;
                row.onDelete += RowOnonDelete;
                row.Activate(contents);
            }
        }
            
  
    }

    private void RowOnonSelect(SaveScenarioRowUI obj)
    {
        nameIpt.text = Path.GetFileNameWithoutExtension(obj.scenarioFile.filename);
    }
    
    private void RowOnonDelete(SaveScenarioRowUI obj)
    {
        DoDelete(obj.scenarioFile);
    }
    
    private void RowOnonOverwrite(SaveScenarioRowUI obj)
    {
        // Saving over a row goes through the same existence check and confirmation as a typed
        // name.
        DoSave(Path.GetFileNameWithoutExtension(obj.scenarioFilename));
    }

    private void DoSave()
    {
        string saveName = nameIpt.text;
        // Dots are removed, so "my.map v1.2" becomes "mymap v12". A name left empty or only
        // whitespace is ignored.
        saveName = saveName.Replace(".", "");
        if (string.IsNullOrWhiteSpace(saveName))
        {
            return;
        }

        DoSave(saveName);
    }

    private void DoSave(string saveFilename)
    {
        ScenarioGame.Type scenarioGameType = currentViewType switch
        {
            ScenarioManager.ViewType.Core => ScenarioGame.Type.Core,
            ScenarioManager.ViewType.Core_DLC1 => ScenarioGame.Type.Core_DLC1,
            ScenarioManager.ViewType.Core_Multiplayer_Coop1 => ScenarioGame.Type.Core_Multiplayer_Coop1,
            ScenarioManager.ViewType.Core_Multiplayer => ScenarioGame.Type.Core_Multiplayer,
            ScenarioManager.ViewType.Core_Multiplayer_DLC1 => ScenarioGame.Type.Core_Multiplayer_DLC1,
            _ => ScenarioGame.Type.User
        };
        
        Debug.LogFormat("saveFilename: {0}", saveFilename);
        Debug.LogFormat("scenarioGameType: {0}", scenarioGameType);
        string path = ResourceSingleton<ScenarioManager>.Instance.GetScenarioDirectory(scenarioGameType);
        // The existence check uses the name after ToFilename plus the ".colonistsmap" extension,
        // in the directory for the current type. WriteSave is still given the name as typed.
        string filePath = Path.Combine(path, saveFilename.ToFilename() + ".colonistsmap");
        Debug.LogFormat("filePath: {0}", filePath);
        
        // Checks the file on disk, not the manager's list, so a file missing from the list is
        // still found.
        if (File.Exists(filePath))
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
            {
                message = LocalizationManager.GetTranslation("OverwriteConfirm").FormatString(saveFilename),
                yesAction = () =>
                {
                    WriteSave(saveFilename);
                }
            });
        }
        else
        {
            WriteSave(saveFilename);
        }
    }

    private void WriteSave(string scenarioFilename)
    {
        ScenarioGame.Type scenarioGameType = currentViewType switch
        {
            ScenarioManager.ViewType.Core => ScenarioGame.Type.Core,
            ScenarioManager.ViewType.Core_DLC1 => ScenarioGame.Type.Core_DLC1,
            ScenarioManager.ViewType.Core_Multiplayer_Coop1 => ScenarioGame.Type.Core_Multiplayer_Coop1,
            ScenarioManager.ViewType.Core_Multiplayer => ScenarioGame.Type.Core_Multiplayer,
            ScenarioManager.ViewType.Core_Multiplayer_DLC1 => ScenarioGame.Type.Core_Multiplayer_DLC1,
            _ => ScenarioGame.Type.User
        };
        
        // The type, name and toggle value are captured now. The saving window is opened from the
        // close callback, after this window's close has begun.
        SetCloseFunc(() =>
        {
            WindowManager.instance.OpenWindow<SavingScenarioWindow>(new SavingScenarioWindowParams
            {
                scenarioType = scenarioGameType,
                scenarioFilename = scenarioFilename,
                keepWorkshopId = keepWorkshopIdTgl.isOn
            });
        });
        
        CloseSelf();
    }

    private void Row_onSelect(ScenarioFile scenarioFile)
    {
        nameIpt.text = Path.GetFileNameWithoutExtension(scenarioFile.filename);
    }

    private void Row_onDoubleClick(ScenarioFile scenarioFile)
    {
        DoSave(Path.GetFileNameWithoutExtension(scenarioFile.filename));
    }

    private void DoClose()
    {
        WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
    }

    protected override void OnRightClick()
    {
        DoClose();
    }

    public override void FinaliseDestroy()
    {
        ClearRows();
        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // User scenarios are read again before drawing, so the list reflects what is on disk when
        // the window opens.
        ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.User);
        
        DrawScenarioRows();

        // The view-type arrows are shown only when running in the Unity editor; elsewhere the view
        // type never changes.
        viewTypeFilterGrp.SetActive(Application.isEditor);
        RefreshViewType();
        
        // The keep-workshop-id option appears only if the scenario being edited has a nonzero
        // published id. The toggle is reset to off on every open without raising its change event.
        keepWorkshopIdGrp.SetActive(Game.instance.editorCurrentScenarioGame.workshopPublishedFileId != 0);
        keepWorkshopIdTgl.SetIsOnWithoutNotify(false);
        
        return base.ProcessOpen(parameters);
    }
    
    void ChangeViewType(int change)
    {
        // The buttons pass 1 or -1. After the change, the label is updated and the rows are
        // redrawn for the new type.
        currentViewType = EnumUtil.Change(currentViewType, change);
        RefreshViewType();
        DrawScenarioRows();
    }

    void RefreshViewType()
    {
        viewTypeFilterLbl.text = currentViewType.ToString();
    }

    public void ClickChangeViewTypeUp()
    {
        ChangeViewType(1);
    }
    
    public void ClickChangeViewTypeDown()
    {
        ChangeViewType(-1);
    }

    void DoDelete(ScenarioFile scenarioFile)
    {
        // Holding either Alt key deletes at once, with no confirmation.
        bool quickDelete = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        if (quickDelete)
        {
            ConfirmDelete(scenarioFile);
        }
        else
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
            {
                message = LocalizationManager.GetTranslation("DeleteScenarioWarning"),
                yesAction = () =>
                {
                    ConfirmDelete(scenarioFile);
                }
            });
        }
    }

    void ConfirmDelete(ScenarioFile scenarioFile)
    {
        ResourceSingleton<ScenarioManager>.Instance.DeleteScenario(scenarioFile);
    }

    protected override void Update()
    {
        base.Update();

        if (isEnabled && WindowManager.instance.GetCurrentWindow() == this)
        {
            // Return saves whenever this is the current window, whichever control has focus; the
            // keypad Enter key is not checked here.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                DoSave();
            }
        }
    }

    public void ClickSave()
    {
        DoSave();
    }

    public void ClickClose()
    {
        DoClose();
    }
}
