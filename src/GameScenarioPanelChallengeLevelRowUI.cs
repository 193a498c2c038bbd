/*
 * Shows one challenge grade row with a title, a grade icon drawn achieved or unachieved, and a
 * time. The current scenario's id is mapped to a challenge id, and that id to a list of
 * achievement ids indexed by grade. Only the icon for the given grade is made visible.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioPanelChallengeLevelRowUI : MonoBehaviour
{
    public Image icon0Img;
    public Image icon1Img;
    public Image icon2Img;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI timeLbl;

    public void Init(int challengeLevel, int ticks)
    {
        // All three icons are hidden first, so only the one matching the grade ends up shown.
        icon0Img.gameObject.SetActive(false);
        icon1Img.gameObject.SetActive(false);
        icon2Img.gameObject.SetActive(false);

        int gameScenarioChallengeId = ChallengeData.scenarioChallengeDict[Game.instance.scenarioData.scenarioId];
        System.Collections.Generic.List<AchievementID> achievementTypeIds = ChallengeData.challengeAchievementDict[gameScenarioChallengeId];

        // Grades other than 0, 1 and 2 leave the title unchanged and all icons hidden.
        switch (challengeLevel)
        {
            case 0:
                titleLbl.text = LocalizationManager.GetTranslation("Challenge_Grade_0").ToLower().ToFirstUpper();
                icon0Img.sprite = ProjectRomeUser.me.HasAchievement(ChallengeData.challengeAchievementDict[gameScenarioChallengeId][0]) ? IconManager.instance.GetAchievedSpriteIcon(achievementTypeIds[0]) : IconManager.instance.GetUnachievedSpriteIcon(achievementTypeIds[0]);
                icon0Img.gameObject.SetActive(true);
            break;
            case 1:
                titleLbl.text = LocalizationManager.GetTranslation("Challenge_Grade_1").ToLower().ToFirstUpper();
                icon1Img.sprite = IconManager.instance.GetUnachievedSpriteIcon(achievementTypeIds[1]);
                icon1Img.sprite = ProjectRomeUser.me.HasAchievement(ChallengeData.challengeAchievementDict[gameScenarioChallengeId][1]) ? IconManager.instance.GetAchievedSpriteIcon(achievementTypeIds[1]) : IconManager.instance.GetUnachievedSpriteIcon(achievementTypeIds[1]);
                icon1Img.gameObject.SetActive(true);
            break;
            case 2:
                titleLbl.text = LocalizationManager.GetTranslation("Challenge_Grade_2").ToLower().ToFirstUpper();
                icon2Img.sprite = ProjectRomeUser.me.HasAchievement(ChallengeData.challengeAchievementDict[gameScenarioChallengeId][2]) ? IconManager.instance.GetAchievedSpriteIcon(achievementTypeIds[2]) : IconManager.instance.GetUnachievedSpriteIcon(achievementTypeIds[2]);
                icon2Img.gameObject.SetActive(true);
            break;
        }

        // Ticks are formatted as game time for the label.
        timeLbl.text = ticks.FormatGameTimeRoundedWordy();
    }
}
