// Stand-in for Unity's Post Processing Stack v2 volume (nothing is rendered): holds its profile.
namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile profile = new PostProcessProfile();
	}
}
