// Stand-in for TextMeshPro's TMP_FontAsset (engine not rebuilt): a font asset the game keeps references to, with its
// face metrics.
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
		[SerializeField] FaceInfo m_FaceInfo = new FaceInfo { scale = 1f };

		public FaceInfo faceInfo
		{
			get { return m_FaceInfo; }
			set { m_FaceInfo = value; }
		}
	}
}
