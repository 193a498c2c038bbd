// Stand-in for UnityEngine.UI.Scrollbar (engine not rebuilt): a control referenced by the UI; nothing is drawn.
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
	}
}
