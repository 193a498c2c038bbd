// Stand-in for Dark Tonic's MasterAudio PlaySoundResult (sound is not rebuilt): the variation a played sound used.
namespace DarkTonic.MasterAudio
{
	public class PlaySoundResult
	{
		public PlaySoundResult(SoundGroupVariation actingVariation)
		{
			ActingVariation = actingVariation;
		}

		public SoundGroupVariation ActingVariation { get; private set; }
	}
}
