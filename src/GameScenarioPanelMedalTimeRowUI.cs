/*
 * Fills one medal row: a translated medal name and tint for gold, silver or bronze, plus the tick
 * count shown as a rounded, worded game time. Everything is set once in Init, and the row listens
 * for no events.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class GameScenarioPanelMedalTimeRowUI : AssetPoolItem
{
	public Image medalImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI timeLbl;

	VictoryMedalType victoryMedalType;
	int ticks;

	public void Init(VictoryMedalType victoryMedalType, int ticks)
	{
		this.victoryMedalType = victoryMedalType;
		this.ticks = ticks;

		// A medal type outside these three cases leaves the title and tint as they were from the
		// pooled row's previous use.
		switch (victoryMedalType)
		{
			case VictoryMedalType.GOLD:
				titleLbl.text = LocalizationManager.GetTranslation("MedalColour_Gold");
				medalImg.color = ResourceSingleton<GameColours>.Instance.MEDAL_GOLD;
				break;
			case VictoryMedalType.SILVER:
				titleLbl.text = LocalizationManager.GetTranslation("MedalColour_Silver");
				medalImg.color = ResourceSingleton<GameColours>.Instance.MEDAL_SILVER;
				break;
			case VictoryMedalType.BRONZE:
				titleLbl.text = LocalizationManager.GetTranslation("MedalColour_Bronze");
				medalImg.color = ResourceSingleton<GameColours>.Instance.MEDAL_BRONZE;
				break;
		}

		timeLbl.text = ticks.FormatGameTimeRoundedWordy();
	}
}
