// Stand-in for Dark Tonic's MasterAudio DelayBetweenSongs (sound is not rebuilt): the pause between playlist songs
// during a game.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class DelayBetweenSongs : MonoBehaviour
	{
		// No music plays, so there are no songs to space out.
		public void OnStartGame()
		{
		}

		public void UnInitGame()
		{
		}
	}
}
