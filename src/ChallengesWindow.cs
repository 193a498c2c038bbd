/*
 * Builds the challenge list from pooled header rows each time the window opens, and returns the
 * rows to the pool when the window is destroyed. Back and right-click both go to the main menu.
 */
using MiroRix.UI;
using UnityEngine;

public class ChallengesWindow : ProjectRomeWindow
{
    [Header("Rows")]
    public Transform rowHolder;

    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ChallengeWindowChallengeHeaderRowUI>();
    }

    void DrawChallenges()
    {
        ClearRows();

        int index = 0;
        foreach (var achievement in ChallengeData.activeAchievements)
        {
            // Only these four achievement IDs produce a row; every other entry in
            // activeAchievements is skipped.
            if (achievement != AchievementID.CHALLENGE_M3_BOAT_B_1 &&
                achievement != AchievementID.CHALLENGE_M5_RESEARCH_1 &&
                achievement != AchievementID.CHALLENGE_M7_BEER_1 &&
                achievement != AchievementID.CHALLENGE_M8_SELL_1)
            {
                continue;
            }
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ChallengeWindowChallengeHeaderRowUI>();
            // index counts matching achievements only and is used as the challenge id key, so the
            // nth match shows challenge n. With two matches, the rows show challenges 0 and 1.
            rowUI.Init(index, ChallengeData.challengeScenarioDict[index], ChallengeData.challengeAchievementDict[index]);
            rowUI.Activate(rowHolder);

            ++index;
        }
    }

    public override void FinaliseDestroy()
    {
        ClearRows();
        base.FinaliseDestroy();
    }

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        DrawChallenges();
        return base.ProcessOpen(parameters);
    }

    protected override void OnRightClick()
    {
        DoBack();
    }

    void DoBack()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }

    public void ClickBack()
    {
        DoBack();
    }
}
