/*
 * Prints every item demand of the bound building into one debug label, and offers buttons that
 * force the building's utility and worker idle checks. Refresh reads the demands again each time
 * it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Text;

public class EntityDebugBuildingDemandsUI : EntitySubInfoUI
{
	public TextMeshProUGUI mainLbl;

	Building building;

	public void Init(Building building)
	{
		this.building = building;

		Refresh();
		gameObject.SetActive(true);
	}


	/// <summary>
	/// Reused between refreshes and cleared before each fill.
	/// </summary>
	List<ItemDemandBase> itemDemands = new List<ItemDemandBase>();
	public override void Refresh()
	{
		StringBuilder sb = new StringBuilder();

		itemDemands.Clear();
		building.GetAllItemDemands(itemDemands);

		// Walks from the end, so the last demand is printed first. A blank line separates entries,
		// with none after the final one.
		int i = itemDemands.Count;
		while (i-- > 0)
		{
			sb.Append(itemDemands[i]);
			if (i > 0)
			{
				sb.AppendLine();
				sb.AppendLine();
			}
		}

		mainLbl.text = sb.ToString();
	}

	public override void Close()
	{
		base.Close();

		building = null;
	}

	public void ClickForceUtilityIdleCheck()
	{
		building.ForceUtilityIdleCheck();
	}

	public void ClickForceWorkerIdleCheck()
	{
		building.ForceWorkerIdleCheck();
	}
}
