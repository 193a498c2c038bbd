// Stand-in for UnityEngine.UI.CanvasScaler (engine not rebuilt): holds how the canvas follows the screen's width or
// height.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] float m_MatchWidthOrHeight;

		public float matchWidthOrHeight
		{
			get { return m_MatchWidthOrHeight; }
			set { m_MatchWidthOrHeight = Mathf.Clamp01(value); }
		}
	}
}
