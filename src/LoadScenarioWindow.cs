/*
 * Builds a newest-first list of scenario files and loads the chosen one when the window closes.
 * DrawScenarios refreshes the user scenarios and then gathers them; core scenarios are added only
 * while dev tools are on. It sorts the list by descending timestamp and fills pooled rows under
 * contents. Closing goes back to the map editor menu.
 */
using UnityEngine;
using MiroRix.UI;
using System.Collections.Generic;
using System;
using TMPro;

public class LoadScenarioWindow : ProjectRomeWindow
{
	public Transform contents;
	public TextMeshProUGUI emptyLbl;

	List<ScenarioGameRowUI> rows = new List<ScenarioGameRowUI>();
    /// <summary>
    /// Reusable buffer, cleared at the start of each draw.
    /// </summary>
    List<ScenarioFile> scenarioFiles = new List<ScenarioFile>();


    #region private
    private void DrawScenarios()
    {
        ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.User);

        scenarioFiles.Clear();

        if (ResourceSingleton<DevTools>.Instance.isOn)
        {
            scenarioFiles.AddRange(ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarioFiles());
        }

        scenarioFiles.AddRange(ResourceSingleton<ScenarioManager>.Instance.GetUserScenarioFiles());

        Debug.LogFormat("LOAD scenarioFiles: {0}", ArrayExtensions.PrintList(scenarioFiles));

        //--Sort
        scenarioFiles.Sort(delegate (ScenarioFile game1, ScenarioFile game2)
        {
            // Comparing game2 with game1 reverses the order: with timestamps 5 and 9, the file
            // stamped 9 comes first.
            return game2.timestamp.CompareTo(game1.timestamp);
        });



        emptyLbl.gameObject.SetActive(scenarioFiles.Count == 0);

        // Returns earlier rows to the pool before drawing the new list.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ScenarioGameRowUI>();

        foreach (ScenarioFile scenarioFile in scenarioFiles)
        {
            ScenarioGameRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioGameRowUI>();
            row.Init(scenarioFile);
            row.onSelect += ScenarioButton_onClick;
            row.Activate(contents);


            // Moving each row to the end makes the on-screen order follow the sorted order, even
            // when pooled rows are reused.
            row.transform.SetAsLastSibling();
        }

    }


    private void ScenarioButton_onClick(ScenarioFile scenarioFile)
    {
        // The scenario loads only once the window has closed.
        SetCloseFunc(() => {
            CoreManager.instance.LoadScenario(scenarioFile);
        });


        CloseSelf();
    }



    public override void FinaliseDestroy()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ScenarioGameRowUI>();

        base.FinaliseDestroy();
    }


    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        DrawScenarios();

        return base.ProcessOpen(parameters);
    }

    private void DoClose()
    {
        WindowManager.instance.OpenWindow<MapEditorMenuWindow>();
    }
    #endregion

    #region overrides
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
