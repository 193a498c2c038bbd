// Stand-in for UnityEngine.UI.Dropdown (engine not rebuilt): holds its options and the chosen index, fires
// onValueChanged when the choice changes; the list is never drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				m_Text = text;
			}

			public string text
			{
				get { return m_Text; }
				set { m_Text = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				if (m_Options.Count == 0)
				{
					return;
				}
				int newValue = Mathf.Clamp(value, 0, m_Options.Count - 1);
				if (newValue == m_Value)
				{
					return;
				}
				m_Value = newValue;
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
		}

		// The object laid under an open list to catch clicks outside it, on the root canvas.
		protected virtual GameObject CreateBlocker(Canvas rootCanvas)
		{
			var blocker = new GameObject("Blocker", typeof(RectTransform));
			blocker.transform.SetParent(rootCanvas != null ? rootCanvas.transform : null, false);
			return blocker;
		}
	}
}
