/*
 * Displays one player's progress toward supplying one item stack at trade terminals: name, item
 * icon, a human or AI marker and a progress bar in the player's colour. Init copies the player
 * colour onto every tinted image, shows the AI icon when the player's ai2 is set, and then calls
 * Refresh, which reads the supplied count from the player's dictionary. In team mode a placeholder
 * image replaces the item icon, and the row shows a bare count instead of count over target.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryFulfilMarketContractsRowEntryRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;

	public Image activePlayerImg;

	public Image inactivePlayerImg;

	public Image activeAIImg;

	public TextMeshProUGUI progressLbl;

	public Image itemIconImg;

	public Image dummyItemImg;

	public SlicedFilledImage progressBar;

	/// <summary>
	/// Multiplies the player colour for the bar tint; Color times float scales all four channels,
	/// alpha included.
	/// </summary>
	public float progressImgOpacity;

	public GameObject successGrp;

	public Image successImg;

	private ItemStack itemStack;

	private Player player;

	private bool isTeamMode;

	public void Init(ItemStack itemStack, Player player, bool isTeamMode)
	{
		this.itemStack = itemStack;
		this.player = player;
		this.isTeamMode = isTeamMode;
		titleLbl.text = player.name;
		dummyItemImg.gameObject.SetActive(this.isTeamMode);
		itemIconImg.gameObject.SetActive(!this.isTeamMode);
		itemIconImg.sprite = IconManager.instance.GetSpriteIcon(itemStack.itemTypeId);
		Color color = player.colourId.ToColour1();
		progressBar.color = color * progressImgOpacity;
		activePlayerImg.color = color;
		inactivePlayerImg.color = color;
		activeAIImg.color = color;
		successImg.color = color;
		bool isAI = player.ai2 != null;
		activePlayerImg.gameObject.SetActive(!isAI);
		inactivePlayerImg.gameObject.SetActive(false);
		activeAIImg.gameObject.SetActive(isAI);
		base.gameObject.SetActive(value: true);
		Refresh();
	}

	public override void Activate()
	{
		base.Activate();
		Refresh();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		player = null;
	}

	/// <summary>
	/// A missing dictionary entry leaves suppliedQuantity at 0, so an item never supplied reads as 0 rather
	/// than failing.
	/// </summary>
	public void Refresh()
	{
		player.tradeTerminalItemSuppliedDict.TryGetValue(itemStack.itemTypeId, out var suppliedQuantity);
		// In solo mode, reaching the quantity hides the count label and shows the success group;
		// in team mode success is never shown here, and the team row reports completion instead.
		bool isFulfilled = suppliedQuantity >= itemStack.quantity;
		successGrp.SetActive(!isTeamMode && isFulfilled);
		progressLbl.gameObject.SetActive(isTeamMode || !isFulfilled);
		if (isTeamMode)
		{
			progressLbl.text = suppliedQuantity.ToString();
		}
		else
		{
			progressLbl.text = ReusableData.FormatString($"{{0}}/{{1}}", suppliedQuantity, itemStack.quantity);
		}
		// Example: 3 of 4 supplied gives 0.75; 6 of 4 is clamped to 1 so the bar never overfills.
		float fill = Mathf.Min(suppliedQuantity / (float)itemStack.quantity, 1f);
		progressBar.fillAmount = fill;
	}
}
