/*
 * Pooled header row for one challenge: shows its name and task, fills its achievement rows, and
 * starts the challenge scenario when clicked.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine.UI;

public class ChallengeWindowChallengeHeaderRowUI : AssetPoolItem {
    public Button mainBtn;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;
    public ChallengeWindowChallengeAchievementRowUI[] achievementRows;
    public ScenarioID scenarioId { get; private set; }

    /// <summary>
    /// Rows are filled in reverse: with three rows, row 0 gets medal 2 and achievements[2], and row
    /// 2 gets medal 0; achievements needs at least as many entries as there are rows.
    /// </summary>
    public void Init(int challengeId, ScenarioID scenarioId, List<AchievementID> achievements) {
        this.scenarioId = scenarioId;
        titleLbl.text = LocalizationManager.GetTranslation("Challenge_" + challengeId + "_Name");
        descriptionLbl.text = LocalizationManager.GetTranslation("Challenge_" + challengeId + "_Task");
        for(int i=0; i<achievementRows.Length; i++) {
            var row = achievementRows[i];
            int invert_i = achievementRows.Length - 1 - i;
            row.Init(challengeId, invert_i, achievements[invert_i]);
        }
    }

    public override void Deactivate() {
        base.Deactivate();
    }

    private void DoClick() {
        // The flag is set on CoreManager before PlayScenario is called; the scenario is looked up
        // by the stored id and always played at NORMAL difficulty.
        CoreManager.instance.injectIsChallengeEnabled = true;
        CoreManager.instance.PlayScenario(ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(this.scenarioId), ScenarioDifficulty.NORMAL, false, "");
    }

    public void Click() {
        DoClick();
    }
}
