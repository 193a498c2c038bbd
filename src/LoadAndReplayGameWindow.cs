/*
 * Lists the save games as pooled rows in load mode, and goes back to the main menu on the close
 * button or a right-click. DrawSaveGames runs once when the window opens. The subscription to the
 * save manager's change event is held only between Enable and Disable. Selecting a row closes the
 * window through CloseSelf.
 */
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;
using System.Collections.Generic;

public class LoadAndReplayGameWindow : ProjectRomeWindow
{
    public Button closeBtn;
    public Transform contents;
    public GameObject emptyGrp;
    List<SaveGameRowUI> rows = new List<SaveGameRowUI>();



    #region private
    protected override void Enable()
    {
        base.Enable();

        // Paired with the removal in Disable, so a disabled window gets no change callbacks.
        ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged += SaveGame_onSaveGamesChanged;
    }

    protected override void Disable()
    {
        base.Disable();

        ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged -= SaveGame_onSaveGamesChanged;
    }

    private SaveGame selectedSaveGame;
    private void DoClose()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }
    #endregion






    #region private
    private void SaveGame_onSaveGamesChanged(string filename)
    {
    }

    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SaveGameRowUI>();
        rows.Clear();
    }

    void DrawSaveGames()
    {
        // Returns any earlier rows to the pool before building the list again.
        ClearRows();

        var saveGames = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameFiles();

        // The empty placeholder shows only when there are no save files.
        emptyGrp.SetActive(saveGames.Count == 0);

        for (int i = 0; i < saveGames.Count; i++)
        {
            SaveGameFile saveGameFile = saveGames[i];

            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<SaveGameRowUI>();
            // The row's position i in the list is passed to Init.
            row.Init(SaveGameRowUI.Mode.Load,saveGameFile,true,  i);
            row.onSelect += Row_onClick;
            row.Activate(contents);
            rows.Add(row);
        }

    }

    private void Row_onClick(SaveGameFile saveGameFile)
    {
        // The close callback is set before CloseSelf so it is in place when the window closes.
        SetCloseFunc(() => {
        });


        CloseSelf();
    }



    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        DrawSaveGames();

        return base.ProcessOpen(parameters);
    }

    public override void FinaliseDestroy()
    {
        // Gives the pooled rows back before the base teardown.
        ClearRows();
        base.FinaliseDestroy();
    }


    protected override void OnRightClick()
    {
        DoClose();
    }


    #endregion



    #region ButtonEvents
    public void ClickClose()
    {
        DoClose();
    }
    #endregion
}
