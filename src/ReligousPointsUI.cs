/*
 * Shows the player's religousPointsData amount with one decimal, so 12.34 shows as 12.3, and
 * refreshes on each change event. InitGame only subscribes and does not draw.
 */
using UnityEngine;

public class ReligousPointsUI : BaseMonoBehaviour 
{
	#region Inspector Variables
	public TMPro.TextMeshProUGUI amountLbl;
	#endregion

	#region Core Methods
	public void InitGame() 
	{
		GameEventAggregator.Listen(this, "meReligousPointsChanged", () => { Refresh(); });
	}
	#endregion

	#region Custom Methods
	public void Refresh() 
	{
		this.amountLbl.text = Player.me.religousPointsData.amount.ToString("0.0");
	}
	#endregion
}
