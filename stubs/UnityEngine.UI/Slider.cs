// Stand-in for UnityEngine.UI.Slider (engine not rebuilt): holds its value within min..max and fires onValueChanged
// when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] protected float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; Set(m_Value, true); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value, true); }
		}

		public virtual float value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public virtual void SetValueWithoutNotify(float input)
		{
			Set(input, false);
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			// No wholeNumbers rounding or visual update here, unlike Unity's Slider, which rounds
			// whole-number sliders and redraws.
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == newValue)
			{
				return;
			}
			m_Value = newValue;
			if (sendCallback)
			{
				onValueChanged.Invoke(newValue);
			}
		}
	}
}
