/*
 * Displays the enemy building that a military building is currently attacking, with its health bar
 * and health numbers, plus the attacker's damage rate. Init stores the military data and refreshes
 * once. Refresh can be called again later but needs militaryData to be non-null, so it must follow
 * Init and not UnInit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class MilitaryAttackGraphTargetBuildingOutputUI : BaseMonoBehaviour
{
	public Image enemyBuildingIconImg;
	public GameObject enemyNoneGrp;
	public GameObject enemySelectedGrp;
	public GameObject enemyHealthGrp;
	public Image enemyHealthBarImg;
	public TextMeshProUGUI enemyCurrentHealthLbl;
	public TextMeshProUGUI enemyMaximumHealthLbl;
	public TextMeshProUGUI damageRateLbl;
	public Color damageRateDefaultCol;
	public Color damageRateBoostCol;

	public BuildingMilitaryData militaryData { get; private set; }

	public void Init(BuildingMilitaryData militaryData)
	{
		this.militaryData = militaryData;
		Refresh();
	}
	public void UnInit()
	{
		militaryData = null;
		// Restores the normal colour so a boosted colour does not carry over to the next Init.
		damageRateLbl.color = damageRateDefaultCol;
	}
    public void Refresh()
    {
		Building building = militaryData.GetCurrentTargetEnemyBuilding();

		// Exactly one of the "none" and "selected" groups is active.
		enemyNoneGrp.SetActive(building == null);
		enemySelectedGrp.SetActive(building != null);
		
		if (building != null)
		{
			enemyBuildingIconImg.sprite = IconManager.instance.GetSpriteIcon(building.typeId, building.age);

			float factor = building.militaryData.GetHitPointsFactor();
			enemyHealthBarImg.fillAmount = factor;
			// Fraction thresholds: 1.0 or above is full, 0.4 up to below 1.0 needs supply, and
			// anything lower is low. For example, 0.5 gives NEED_SUPPLY and 0.3 gives LOW_SUPPLY.
			if(factor >= 1.0f)
			{
				enemyHealthBarImg.color = ResourceSingleton<GameColours>.Instance.FULL_SUPPLY;
			}
			else if(factor >= 0.4f)
			{
				enemyHealthBarImg.color = ResourceSingleton<GameColours>.Instance.NEED_SUPPLY;
			}
			else
			{
				enemyHealthBarImg.color = ResourceSingleton<GameColours>.Instance.LOW_SUPPLY;
			}

			// Rounds up, so 12.2 hit points shows as "13" and a nonzero remainder never displays
			// as 0.
			enemyCurrentHealthLbl.text = Mathf.CeilToInt(building.militaryData.GetCurrentHitPoints()).ToString();
			enemyMaximumHealthLbl.text = Mathf.CeilToInt(building.militaryData.GetTotalHitPoints()).ToString();
		}

		if (militaryData.IsAttackRateBoosted())
		{
			damageRateLbl.color = damageRateBoostCol;
		}
		else
		{
			damageRateLbl.color = damageRateDefaultCol;
		}

		// "0.#" drops a zero fraction: 2.0 shows "2" and 2.35 shows "2.4".
		damageRateLbl.text = militaryData.GetHitPointAttackRate().ToString("0.#");
    }
}
