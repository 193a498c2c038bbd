using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail panel of the scenario manager: the chosen scenario's thumbnail, title, description,
/// victory conditions and required mods, and the play, edit and delete buttons that the window
/// answers through the events.
/// </summary>
public class ScenarioManagerPanel : MonoBehaviour {
    public RawImage thumbnailImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;
    public Transform victoryRowHolderTfm;
    public GameObject emptyVictoryConditionsGrp;
    public Transform modDependencyHolderTfm;
    public GameObject modDependenciesGrp;
    public GameObject notPlayableGrp;

    public ScenarioGame scenarioGame { get; private set; }

    private List<ScenarioManagerPanelVictoryConditionRowUI> victoryConditionRowUIs = new List<ScenarioManagerPanelVictoryConditionRowUI>();
    private List<ScenarioManagerPanelModDependencyRowUI> dependencyRowUIs = new List<ScenarioManagerPanelModDependencyRowUI>();

    public event Action onPlayScenario;
    public event Action<ScenarioFile> onEditScenario;
    public event Action<ScenarioGame> onDeleteScenario;

    public void InitScenarioGame(ScenarioGame scenarioGame) {
        this.scenarioGame = scenarioGame;

        thumbnailImg.texture = scenarioGame.thumbnail;
        titleLbl.text = scenarioGame.title;
        descriptionLbl.text = scenarioGame.description;
        if (notPlayableGrp != null) notPlayableGrp.SetActive(!scenarioGame.isVerifiedPlayable);

        PopulateVictoryConditions();
        PopulateModDependencies();
    }

    private void OnDisable() {
        ClearVictoryConditionRows();
        ClearModDependencyRows();
    }

    /// <summary>
    /// Rows go back to the pool last-first before the list is cleared.
    /// </summary>
    private void ClearVictoryConditionRows() {
        int i = victoryConditionRowUIs.Count;
        while (i-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionRowUIs[i]);
        }
        victoryConditionRowUIs.Clear();
    }

    private void ClearModDependencyRows() {
        int i = dependencyRowUIs.Count;
        while (i-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(dependencyRowUIs[i]);
        }
        dependencyRowUIs.Clear();
    }

    /// <summary>
    /// A time limit shows the time-limit groups in place of the plain victory condition groups.
    /// </summary>
    private void PopulateVictoryConditions() {
        ClearVictoryConditionRows();

        ScenarioData scenarioData = scenarioGame.scenarioData;
        if (scenarioData != null) {
            List<ScenarioVictoryConditionGroup> groups = scenarioData.timeLimitInMonths > 0
                ? scenarioData.timeLimitVictoryConditionGroups
                : scenarioData.victoryConditionGroups;

            foreach (ScenarioVictoryConditionGroup group in groups) {
                for (int j = 0; j < group.victoryConditionInfos.Count; j++) {
                    ScenarioManagerPanelVictoryConditionRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioManagerPanelVictoryConditionRowUI>();
                    row.Init(group.victoryConditionInfos[j]);
                    row.Activate(victoryRowHolderTfm);
                    victoryConditionRowUIs.Add(row);
                }
            }
        }

        emptyVictoryConditionsGrp.SetActive(victoryConditionRowUIs.Count == 0);
    }

    private void PopulateModDependencies() {
        ClearModDependencyRows();

        if (scenarioGame.scenarioData != null) {
            foreach (string modId in scenarioGame.scenarioData.requiredModIds) {
                ScenarioManagerPanelModDependencyRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioManagerPanelModDependencyRowUI>();
                row.Init(modId);
                row.Activate(modDependencyHolderTfm);
                dependencyRowUIs.Add(row);
            }
        }

        if (modDependenciesGrp != null) modDependenciesGrp.SetActive(dependencyRowUIs.Count > 0);
    }

    #region Input Events

    public void ClickPlay() {
        onPlayScenario?.Invoke();
    }

    public void ClickEdit() {
        onEditScenario?.Invoke(scenarioGame.scenarioFile);
    }

    public void ClickDelete() {
        onDeleteScenario?.Invoke(scenarioGame);
    }

    #endregion
}
