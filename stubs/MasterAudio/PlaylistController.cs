// Stand-in for Dark Tonic's MasterAudio PlaylistController (sound is not rebuilt): no song is ever playing.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public AudioClip CurrentPlaylistClip
		{
			get { return null; }
		}
	}
}
