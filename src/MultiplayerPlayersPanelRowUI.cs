/*
 * Shows one player in the multiplayer list. Name and colour are set once in Init, and each Refresh
 * reads ping and FPS again from the network manager and colours them against thresholds set in the
 * inspector. AI players get their own colour swatch and dashes instead of numbers. Init subscribes
 * to DevTools.onToggled and Deactivate unsubscribes, so a pooled row has to pass through
 * Deactivate before reuse.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.Network;

public class MultiplayerPlayersPanelRowUI : AssetPoolItem
{
	public Image playerColImg;
	public Image aiColImg;
	public TextMeshProUGUI nameLbl;

	public Image pingQualityImg;
	public TextMeshProUGUI pingLbl;

	public Image fpsQualityImg;
	public TextMeshProUGUI fpsLbl;

	public Color aiCol;
	public Color goodCol;
	public Color averageCol;
	public Color badCol;

	/// <summary>
	/// Ping counts as better when lower, FPS when higher; each pair splits its values into good,
	/// average and bad.
	/// </summary>
	public int goodPingVal;
	public int averagePingVal;
	public int goodFPSVal;
	public int averageFPSVal;

	Player player;

	public void Init(Player player)
	{
		this.player = player;
		this.nameLbl.text = player.name;
		this.playerColImg.color = player.colourId.ToColour1();
		this.playerColImg.gameObject.SetActive(!player.IsAI());

		this.aiColImg.color = player.colourId.ToColour1();
		this.aiColImg.gameObject.SetActive(player.IsAI());

		Refresh();

		DevTools.onToggled += DevTools_onToggled;
	}

	public override void Deactivate()
	{
		DevTools.onToggled -= DevTools_onToggled;

		player = null;

		base.Deactivate();
	}

	void DevTools_onToggled(bool isOn)
	{
		Refresh();
	}

	public void Refresh()
	{
		if (player.IsAI())
		{
			this.pingLbl.text = "-";
			this.fpsLbl.text = "-";
			this.pingQualityImg.color = aiCol;
			this.fpsQualityImg.color = aiCol;
			return;
		}

		int ping = GameNetworkManager.instance.GetPingForPlayer(player.uid);
		int fps = GameNetworkManager.instance.GetFPSForPlayer(player.uid);

		this.pingLbl.text = ping.ToString();
		this.fpsLbl.text = fps.ToString();

		// Both comparisons are strict: with goodPingVal 50 and averagePingVal 150, a ping of 50 is
		// average and 150 is bad.
		if (ping < goodPingVal)
		{
			this.pingQualityImg.color = goodCol;
		}
		else if (ping < averagePingVal)
		{
			this.pingQualityImg.color = averageCol;
		}
		else
		{
			this.pingQualityImg.color = badCol;
		}

		// Strict too: FPS equal to goodFPSVal is average, and FPS equal to averageFPSVal is bad.
		if (fps > goodFPSVal)
		{
			this.fpsQualityImg.color = goodCol;
		}
		else if (fps > averageFPSVal)
		{
			this.fpsQualityImg.color = averageCol;
		}
		else
		{
			this.fpsQualityImg.color = badCol;
		}
	}
}
