// Stand-in for UnityEngine.UI.Text (engine not rebuilt): holds its string; nothing is drawn.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		[SerializeField] string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
