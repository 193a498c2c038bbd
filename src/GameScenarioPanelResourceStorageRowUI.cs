/*
 * Shows progress toward storing a target amount of one item type. Init sets the icon and label
 * once, then Refresh sums that item across all of the player's building storages and redraws the
 * bar. While the row is active, each storage-changed event triggers another full sum.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class GameScenarioPanelResourceStorageRowUI : AssetPoolItem
{
	public Image iconImg;
	public TextMeshProUGUI itemNameLbl;

	public GameObject progressGrp;
	public TextMeshProUGUI progressLbl;
	public Image widthBar;
	public GameObject completeGrp;

	public int maxWidth;

	ItemID itemTypeId;
	int targetAmount;

	public void Init(ScenarioVictoryResourceStorageInfo resourceStorageInfo)
	{
		itemTypeId = resourceStorageInfo.itemTypeId;
		targetAmount = resourceStorageInfo.amount;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
		itemNameLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("VictoryCondition_ResourceStorage"),
			targetAmount,
			itemTypeId.ToName());
		Refresh();
	}

	public override void Activate()
	{
		base.Activate();

		GameEventAggregator.Listen(this, "meStorageChanged", Player_onStorageChanged);
	}

	public override void Deactivate()
	{
		GameEventAggregator.StopListening(this, "meStorageChanged");
		base.Deactivate();
	}

	void Player_onStorageChanged()
	{
		Refresh();
	}

	public void Refresh()
	{
		int filledAmount = 0;
		foreach (var storageData in Player.me.buildingStorageDatas)
		{
			filledAmount += storageData.GetStoredAmountOfItem(itemTypeId);
		}

		// A target of 0 or less counts as complete at once, so the ratio below never divides by
		// zero.
		bool isComplete = filledAmount >= targetAmount;

		progressGrp.SetActive(!isComplete);
		completeGrp.SetActive(isComplete);

		progressLbl.text = ReusableData.FormatString("{0}/{1}", filledAmount, targetAmount);
		if (!isComplete)
		{
			// With maxWidth 100 and 30 of 120 stored, the ratio is 0.25 and offsetMax.x becomes
			// -100 + 25 = -75.
			float filledRatio = filledAmount / (float)targetAmount;
			Vector2 offsetMax = widthBar.rectTransform.offsetMax;
			offsetMax.x = -maxWidth + maxWidth * filledRatio;
			widthBar.rectTransform.offsetMax = offsetMax;
		}
	}
}
