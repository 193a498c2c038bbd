/*
 * Fetches the list of bug report games and shows one row per report, each offering replay and
 * load. ProcessOpen starts LoadBugReportsCo without waiting for it, so the window opens while
 * BugReportManager loads, and DrawSaveGames runs only after that load ends. Rows are instantiated
 * from rowPfb under contents rather than taken from a pool. The close button listener is added in
 * Enable and removed in Disable.
 */
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;
using System.Collections.Generic;
using System.Collections;

public class LoadBugReportGameWindow : ProjectRomeWindow
{
    public Button closeBtn;
    public BugReportGameRow rowPfb;
    public Transform contents;

    public Text emptyLbl;

    protected override void Enable()
    {
        base.Enable();


        closeBtn.onClick.AddListener(DoClose);

    }

    protected override void Disable()
    {
        base.Disable();

        closeBtn.onClick.RemoveListener(DoClose);
    }


    private void DoClose()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }


    private void DoSave()
    {

    }

    #region private




    void DrawSaveGames()
    {


        var bugReportResults = BugReportManager.bugReportResults;

        // Reads results.Length, so results must be non-null once the load has finished; the label
        // shows only for zero reports.
        emptyLbl.gameObject.SetActive(bugReportResults.results.Length == 0);

        for (int i = 0; i < bugReportResults.results.Length; i++)
        {
            BugReport bugReport = bugReportResults.results[i];

            BugReportGameRow row = MonoBehaviourExt.CustomInstantiate(this, rowPfb);
            row.Init(bugReport);
            row.onReplay += Row_onClickReplay;
            row.onLoad += Row_onClickLoad;
            row.transform.SetParent(contents);
        }

    }

    private void Row_onClickReplay(BugReport bugReport)
    {
        // Replay passes true and load passes false to the same download coroutine.
        StartCoroutine(LoadBugReportsCo(bugReport,true));
    }
    private void Row_onClickLoad(BugReport bugReport)
    {
        StartCoroutine(LoadBugReportsCo(bugReport,false));
    }
    #endregion


    #region private

    private IEnumerator LoadBugReportsCo(BugReport bugReport, bool isReplay)
    {
        // Waits until BugReportManager has finished downloading the report's file.
        yield return StartCoroutine(BugReportManager.DownloadBugReportGameCo(bugReport.filename));
    }


    private IEnumerator LoadBugReportsCo()
    {

        yield return StartCoroutine(BugReportManager.LoadBugReportGames());

        // The rows are drawn only after the report list has loaded.
        DrawSaveGames();
    }



    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        // This is not yielded, so the base open goes ahead while the reports are still loading.
        StartCoroutine(LoadBugReportsCo());

        yield return base.ProcessOpen(parameters);
    }
    #endregion






}
