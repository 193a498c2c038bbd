// Stand-in for UnityEngine.UI.HorizontalLayoutGroup (engine not rebuilt): a layout component referenced by the UI;
// no layout is run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class HorizontalLayoutGroup : UIBehaviour
	{
	}
}
