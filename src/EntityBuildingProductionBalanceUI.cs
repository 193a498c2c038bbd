/*
 * Connects a slider to a building's production balance between its first two produced item groups.
 * Init fills the icons and labels from the production info, syncs the slider and then activates
 * the object. Activation subscribes to balance updates through OnEnable. Moving the slider records
 * a command, and the data's update event then moves the slider and greys out the output that the
 * balance fully excludes.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingProductionBalanceUI : EntitySubInfoUI
{
	public Image item1IconImg;
	public Image item2IconImg;
	public TextMeshProUGUI item1Lbl;
	public TextMeshProUGUI item2Lbl;
	public Color labelEnabledCol;
	public Color labelDisabledCol;
	public Color iconEnabledCol;
	public Color iconDisabledCol;
	public Slider productionBalanceSld;
	private float barWidth = 290f;
	private Building building;
    
	public void Init(Building building)
	{
		this.building = building;
		var itemStackGroupsProduced = building.productionData.GetInfo().itemStackGroupsProduced;
		for (int i = 0; i < itemStackGroupsProduced.Count; i++)
		{
			var itemStackGroup = itemStackGroupsProduced[i];
			StringBuilder sb = new StringBuilder();
			for (int j = 0; j < itemStackGroup.stacks.Count; j++)
			{
				if (j != 0)
				{
					sb.Append(", ");
				}
				sb.Append(itemStackGroup.stacks[j].itemTypeId.ToName());
				if (i == 0)
				{
					item1IconImg.sprite = IconManager.instance.GetSpriteIcon(itemStackGroup.stacks[j].itemTypeId);
				}
				if (i == 1)
				{
					item2IconImg.sprite = IconManager.instance.GetSpriteIcon(itemStackGroup.stacks[j].itemTypeId);
				}
			}
			if (i == 0)
			{
				item1Lbl.text = sb.ToString();
			}
			else
			{
				item2Lbl.text = sb.ToString();
			}
		}
		// The slider and colours are synced before activation, and building is set before
		// SetActive. OnEnable reads building to subscribe.
		ProductionData_onProductionBalanceChanged(building.productionData.productionBalance);
		gameObject.SetActive(true);
	}

	private void OnEnable()
	{
		building.productionData.onProductionBalanceUpdated += ProductionData_onProductionBalanceChanged;
	}

	private void OnDisable()
	{
		building.productionData.onProductionBalanceUpdated -= ProductionData_onProductionBalanceChanged;
	}

	private void ProductionData_onProductionBalanceChanged(int newBalance)
	{
		// This is integer division, so the slider moves in steps of 25: a balance of 75 gives 3,
		// and 60 gives 2.
		productionBalanceSld.value = newBalance / 25;
		RefreshIcons();
	}

	public void OnValueChanged(float newValue)
	{
		// The inverse mapping: slider value 3 records a balance of 75.
		Game.instance.RecordUserCommand(new ChangeBuildingProductionBalanceUserCommand(building, Mathf.RoundToInt(newValue * 25)), Player.me);
	}
	
	private void RefreshIcons()
	{
		// A balance of 100 greys out item 1 and a balance of 0 greys out item 2. Any value in
		// between keeps both enabled.
		item1IconImg.color = building.productionData.productionBalance != 100 ? iconEnabledCol : iconDisabledCol;
		item2IconImg.color = building.productionData.productionBalance != 0 ? iconEnabledCol : iconDisabledCol;
		item1Lbl.color = building.productionData.productionBalance != 100 ? labelEnabledCol : labelDisabledCol;
		item2Lbl.color = building.productionData.productionBalance != 0 ? labelEnabledCol : labelDisabledCol;
	}

	public override void Refresh()
	{
	}

	public override void Close()
	{
		base.Close();
		building = null;
	}
}
