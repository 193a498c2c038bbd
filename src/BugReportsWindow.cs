/*
 * Lists the folders found in the user bug report directory as pooled rows, newest first, and turns
 * a row selection into a replay of its save. Opening fills bugReports from disk and draws the
 * rows. Closing clears the list and returns to the game menu or the main menu, depending on
 * whether a game is running. Rows go back to the pool on every redraw and on destroy.
 */
using MiroRix.UI;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BugReportsWindow : ProjectRomeWindow
{
    public Transform rowHolderTfm;
    public GameObject emptyGrp;

    List<DirectoryInfo> bugReports = new List<DirectoryInfo>();
    List<BugReportRowUI> rows = new List<BugReportRowUI>();

    void DoClose()
    {
        // The list is cleared on close so no stale entries are kept while the window is shut.
        bugReports.Clear();
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
        {
            WindowManager.instance.OpenWindow<GameMenuWindow>();
        }
        else
        {
            WindowManager.instance.OpenWindow<MainMenuWindow>();
        }
    }

    void ClearRows()
    {
        // ResetItems hands every BugReportRowUI back to the pool, so the local rows list is
        // cleared along with it.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<BugReportRowUI>();
        rows.Clear();
    }

    void DrawBugReports()
    {
        ClearRows();
        // With no report folders the empty group shows and the loop adds nothing.
        emptyGrp.SetActive(bugReports.Count == 0);
        for (int i = 0; i < bugReports.Count; i++)
        {
            DirectoryInfo dirInfo = bugReports[i];
            BugReportRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<BugReportRowUI>();
            rowUI.Init(dirInfo);
            rowUI.onSelect += Row_onClick;
            rowUI.Activate(rowHolderTfm);
            rows.Add(rowUI);
        }
    }

    void Row_onClick(SaveGameFile saveGameFile)
    {
        // The replay is handed to SetCloseFunc before CloseSelf instead of being started here.
        // During gameplay the current game is quit and then replayed; otherwise the save is
        // replayed directly.
        SetCloseFunc(() =>
        {
            if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
            {
                CoreManager.instance.QuitGameAndReplay(saveGameFile);
            }
            else
            {
                CoreManager.instance.ReplayGame(saveGameFile);
            }
        });
        CloseSelf();
    }

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        bugReports.Clear();
        DirectoryInfo d = new DirectoryInfo(BugReportManager.GetUserBugReportDirectory());
        foreach (var item in d.GetDirectories())
        {
            bugReports.Add(item);
        }
        // Sort the reports by newest first
        bugReports.Sort((DirectoryInfo dir1, DirectoryInfo dir2) => dir2.LastWriteTime.CompareTo(dir1.LastWriteTime));

        DrawBugReports();

        return base.ProcessOpen(parameters);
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

    public void ClickClose()
    {
        DoClose();
    }
}
