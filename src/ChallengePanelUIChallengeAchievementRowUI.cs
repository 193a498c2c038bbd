/*
 * Fills one achievement row of a challenge panel, showing the achieved or unachieved icon and text
 * colour depending on whether the current user holds the achievement.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class ChallengePanelUIChallengeAchievementRowUI : MonoBehaviour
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

        // Both labels share one colour: white once achieved, unachievedCol otherwise.
        titleLbl.color = timeLbl.color = hasAchievement ? Color.white : unachievedCol;

        // Keys are built from the ids: challengeId 3 and medalId 0 give "Challenge_Grade_0" and
        // "Challenge_3_Time_0".
        titleLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString<int>("Challenge_Grade_{0}", medalId));
        timeLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString<int, int>("Challenge_{0}_Time_{1}", challengeId, medalId));
    }
}
