/*
 * Fills one achievement row of the challenge window, showing the achieved or unachieved icon and
 * text colour depending on whether the current user holds the achievement.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class ChallengeWindowChallengeAchievementRowUI : MonoBehaviour
{
    public Image incompleteIconImg;
    public Image completeIconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI timeLbl;

    public Color unachievedCol;

    public void Init(int challengeId, int medalId, AchievementID achievementId)
    {
        bool hasAchievement = ProjectRomeUser.me.HasAchievement(achievementId);

        incompleteIconImg.sprite = IconManager.instance.GetUnachievedSpriteIcon(achievementId);
        completeIconImg.sprite = IconManager.instance.GetAchievedSpriteIcon(achievementId);
        incompleteIconImg.gameObject.SetActive(!hasAchievement);
        completeIconImg.gameObject.SetActive(hasAchievement);

        // White once achieved, unachievedCol otherwise, applied to both labels.
        titleLbl.color = timeLbl.color = hasAchievement ? Color.white : unachievedCol;

        // Example: challengeId 2 and medalId 1 look up "Challenge_Grade_1" and
        // "Challenge_2_Time_1".
        titleLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString<int>("Challenge_Grade_{0}", medalId));
        timeLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString<int, int>("Challenge_{0}_Time_{1}", challengeId, medalId));
    }
}
