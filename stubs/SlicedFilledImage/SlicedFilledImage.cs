// Stand-in for the SlicedFilledImage uGUI component (a third-party asset; nothing is drawn): holds its fill amount.
using UnityEngine;
using UnityEngine.UI;

public class SlicedFilledImage : Graphic
{
	[SerializeField] float m_FillAmount = 1f;

	public float fillAmount
	{
		get { return m_FillAmount; }
		set { m_FillAmount = Mathf.Clamp01(value); }
	}
}
