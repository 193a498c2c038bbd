// Stand-in for UnityEngine.TextCore's FaceInfo (engine not rebuilt): a font's face metrics, as TextMeshPro keeps them.
using System;

namespace UnityEngine.TextCore
{
	[Serializable]
	public struct FaceInfo
	{
		[SerializeField] float m_Scale;

		public float scale
		{
			get { return m_Scale; }
			set { m_Scale = value; }
		}
	}
}
