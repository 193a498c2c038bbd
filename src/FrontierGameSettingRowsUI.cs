/*
 * Small row components that each show one frontier game setting. Each Init writes the localized
 * text, tints the label and the icon with the given colour, and activates the row's GameObject.
 * Two rows fill a value into their translation template, and the other two show a fixed translated
 * line.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class FrontierMonumentBoostMultiplierRowUI : BaseMonoBehaviour
{
	public Image mainIconImg;
	public TMPro.TextMeshProUGUI mainTxt;

	/// <summary>
	/// The multiplier is formatted with one decimal place before it goes into the template, so 2
	/// shows as 2.0 and 1.5 as 1.5.
	/// </summary>
	public void Init(Color col, float multiplier)
	{
		mainTxt.text = ReusableData.FormatString(LocalizationManager.GetTranslation("GameSetting_MonumentBoostMultiplier"), multiplier.ToString("F1"));
		this.mainTxt.color = col;
		mainIconImg.color = col;
		this.gameObject.SetActive(true);
	}
}

public class FrontierPlayerSettingStartingMoneyRowUI : BaseMonoBehaviour
{
	public Image mainIconImg;
	public TMPro.TextMeshProUGUI mainTxt;

	/// <summary>
	/// The parameters are value then colour, the reverse of the multiplier row. The float is passed
	/// to FormatString without any formatting.
	/// </summary>
	public void Init(float startingMoney, Color col)
	{
		mainTxt.text = ReusableData.FormatString(LocalizationManager.GetTranslation("GameSetting_StartingMoney"), startingMoney);
		this.mainTxt.color = col;
		mainIconImg.color = col;
		this.gameObject.SetActive(true);
	}
}
public class FrontierSomeBuildingsDisabledRowUI : BaseMonoBehaviour
{
	public Image mainIconImg;
	public TMPro.TextMeshProUGUI mainTxt;

	public void Init(Color col)
	{
		this.mainTxt.text = LocalizationManager.GetTranslation("GameSetting_SomeBuildingsDisabled");
		this.mainTxt.color = col;
		mainIconImg.color = col;
		this.gameObject.SetActive(true);
	}
}
public class FrontierSomeTechPreresearchedRowUI : BaseMonoBehaviour
{
	public Image mainIconImg;
	public TMPro.TextMeshProUGUI mainTxt;

	public void Init(Color col)
	{
		this.mainTxt.text = LocalizationManager.GetTranslation("GameSetting_SomeTechPreresearched");
		this.mainTxt.color = col;
		mainIconImg.color = col;
		this.gameObject.SetActive(true);
	}
}
