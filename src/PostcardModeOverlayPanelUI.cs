/*
 * Frame drawn over the screen in postcard mode: a title, four border strips and a logo, all
 * resized together.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostcardModeOverlayPanelUI : BaseMonoBehaviour 
{
	#region Inspector Variables
	public TMPro.TextMeshProUGUI titleLbl;
	public Image leftBorderImg;
	public Image rightBorderImg;
	public Image topBorderImg;
	public Image bottomBorderImg;

	public RectTransform logoRct;
	#endregion

	#region Custom Methods
	public void UpdateTitle(string title) 
	{
		this.titleLbl.text = title;
	}

	/// <summary>
	/// The side strips take the size as width and the top and bottom strips take it as height. The
	/// title and logo are kept 10 units inside the border. For example, size 32 puts the title 42
	/// from the top with height 100, and the logo 42 from the bottom and right at its current size.
	/// </summary>
	public void UpdateBorderSize(int size) 
	{
		this.leftBorderImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
		this.rightBorderImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
		this.topBorderImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
		this.bottomBorderImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);

		this.titleLbl.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 10 + size, 100f);

		this.logoRct.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 10 + size, this.logoRct.rect.height);
		this.logoRct.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right,10 + size, this.logoRct.rect.width);
	}
	#endregion
}
