// Stand-in for UnityEngine.UI.ColorBlock (engine not rebuilt): the colours of a control's states.
using System;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;

		public static ColorBlock defaultColorBlock
		{
			get { return new ColorBlock { normalColor = Color.white }; }
		}
	}
}
