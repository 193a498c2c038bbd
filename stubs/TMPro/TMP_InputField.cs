// Stand-in for TextMeshPro's TMP_InputField (engine not rebuilt): holds its text; it has the focus while it is the
// event system's selected object.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[UnityEngine.SerializeField] protected string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public bool isFocused
		{
			get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
		}

		public void DeactivateInputField()
		{
			if (isFocused && !EventSystem.current.alreadySelecting)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
		}
	}
}
