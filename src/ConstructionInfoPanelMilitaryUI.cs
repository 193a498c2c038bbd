/*
 * Fills the defence and attack section for a military building: repair inputs and output, hit
 * points, armour, territory range, and ammunition with its daily damage. Every group is hidden
 * first and then shown only when its data calls for it, so a reused panel keeps nothing from an
 * earlier building. Player bonuses scale the repair amount and armour, and boosted figures use the
 * MONUMENT_BOOST colour.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class ConstructionInfoPanelMilitaryUI : BaseMonoBehaviour
{
    [Header("Defence")]
    public TextMeshProUGUI hitPointsLbl;
    public TextMeshProUGUI armourLbl;
    public TextMeshProUGUI territoryRangeLbl;
    public GameObject arrow_1_1_Grp;
    public GameObject arrow_2_1_Grp;
    public GameObject repairInput1Grp;
    public GameObject repairInput2Grp;
    public Image repairInput1ItemIconImg;
    public Image repairInput2ItemIconImg;
    public TextMeshProUGUI repairInput1RateLbl;
    public TextMeshProUGUI repairInput2RateLbl;
    public TextMeshProUGUI repairOutputAmountLbl;
    public TextMeshProUGUI repairOutputRateLbl;

    [Header("Attack")]
    public GameObject cantAttackGrp;
    public GameObject attackGrp;
    public Image attackInputItemIconImg;
    public TextMeshProUGUI attackInputRateLbl;
    public TextMeshProUGUI attackOutputRateLbl;
    public TextMeshProUGUI attackOutputAmountLbl;

    public void Init(BuildingMilitaryDataInfo info)
    {
        this.arrow_1_1_Grp.SetActive(false);
        this.arrow_2_1_Grp.SetActive(false);

        // One repair input shows the 1-to-1 arrow and two show the 2-to-1 arrow; zero or more than
        // two inputs show neither.
        if (info.repairItemRequirements.Count == 1)
            this.arrow_1_1_Grp.SetActive(true);
        else if (info.repairItemRequirements.Count == 2)
            this.arrow_2_1_Grp.SetActive(true);

        this.repairInput1Grp.SetActive(false);
        this.repairInput2Grp.SetActive(false);

        // Only the first two repair requirements are shown, and both input rates come from the
        // same repairTime.
        if (info.repairItemRequirements.Count >= 1)
        {
            this.repairInput1Grp.SetActive(true);
            this.repairInput1ItemIconImg.sprite = IconManager.instance.GetSpriteIcon(info.repairItemRequirements[0].itemTypeId);
            this.repairInput1RateLbl.text = info.repairTime.ToGameDayRateFromSeconds().ToString("0.0") + LocalizationManager.GetTranslation("PerDayShort");
        }
        if (info.repairItemRequirements.Count >= 2)
        {
            this.repairInput2Grp.SetActive(true);
            this.repairInput2ItemIconImg.sprite = IconManager.instance.GetSpriteIcon(info.repairItemRequirements[1].itemTypeId);
            this.repairInput2RateLbl.text = info.repairTime.ToGameDayRateFromSeconds().ToString("0.0") + LocalizationManager.GetTranslation("PerDayShort");
        }

        var repairMultiplier = Player.me.GetRepairHitPointMultiplier();
        // The repair amount is rounded after the bonus: 10 hit points with a multiplier of 1.5
        // gives 15. The daily rate multiplies that by repairs per day and rounds again.
        var repairAmount = Mathf.RoundToInt(info.hitPointsPerRepair * repairMultiplier);
        
        this.repairOutputAmountLbl.text = repairAmount.ToString();
        this.repairOutputRateLbl.text = Mathf.RoundToInt(info.repairTime.ToGameDayRateFromSeconds() * repairAmount).ToString("0") + LocalizationManager.GetTranslation("PerDayShort");
        this.repairOutputRateLbl.color = repairMultiplier > 1.0f ? ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST : Color.white;

        this.hitPointsLbl.text = info.hitPoints.ToString();

        var defenceMultiplier = Player.me.GetBonusArmourDamageReductionMultiplier();
        // Armour is shown as the percent of damage removed: a multiplier of 0.8 with a bonus of
        // 1.0 gives (1 - 0.8) * 100 = 20, shown as - 20%. A result of 0 shows a plain dash.
        var armourValue = Mathf.RoundToInt(((1.0f - (info.armourDamageReductionMultiplier * defenceMultiplier)) * 100.0f));

        if (armourValue != 0)
        {
            this.armourLbl.text = $"- {armourValue}%";
            this.armourLbl.color = ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST;
        }
        else
        {
            this.armourLbl.text = "-";
            this.armourLbl.color = Color.white;
        }

        this.territoryRangeLbl.text = info.ownershipRange.ToString();

        this.cantAttackGrp.SetActive(false);
        this.attackGrp.SetActive(false);

        // Damage comes from the projectile that the codex maps to the ammunition item; the daily
        // figure is reloads per day times damage, rounded.
        if (info.canAttack)
        {
            this.attackGrp.SetActive(true);
            this.attackInputItemIconImg.sprite = IconManager.instance.GetSpriteIcon(info.attackItemRequirement.itemTypeId);
            this.attackInputRateLbl.text = info.reloadTime.ToGameDayRateFromSeconds().ToString("0.0") + LocalizationManager.GetTranslation("PerDayShort");

            var attackDamage = Game.instance.codex.GetProjectileByItemTypeId(info.attackItemRequirement.itemTypeId).ToInfo().damage;

            this.attackOutputRateLbl.text = Mathf.RoundToInt(info.reloadTime.ToGameDayRateFromSeconds() * attackDamage).ToString() + LocalizationManager.GetTranslation("PerDayShort");
            this.attackOutputAmountLbl.text = attackDamage.ToString();
        }
        else
        {
            this.cantAttackGrp.SetActive(true);
        }

        this.gameObject.SetActive(true);
    }
}
