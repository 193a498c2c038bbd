// Stand-in for UnityEngine.UI.Image (engine not rebuilt): holds its sprite and fill amount; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		// Sizes the element to its sprite's pixel size.
		public virtual void SetNativeSize()
		{
			if (m_Sprite != null && rectTransform != null)
			{
				rectTransform.sizeDelta = m_Sprite.rect.size;
			}
		}
	}
}
