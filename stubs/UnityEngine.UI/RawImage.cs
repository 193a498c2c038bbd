// Stand-in for UnityEngine.UI.RawImage (engine not rebuilt): holds its texture; nothing is drawn.
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}
}
