// Stand-in for Dark Tonic's MasterAudio SoundGroupVariation (sound is not rebuilt): the voice a sound was played on,
// whose volume, pitch and pan the game may still set. Its VarAudio holds those values in place of an audio source.
namespace DarkTonic.MasterAudio
{
	public class SoundGroupVariation
	{
		public class VariationAudio
		{
			public float volume = 1f;
			public float pitch = 1f;
			public float panStereo;
		}

		public SoundGroupVariation(float volume, float pitch)
		{
			VarAudio = new VariationAudio { volume = volume, pitch = pitch };
		}

		public VariationAudio VarAudio { get; private set; }

		// The sound ended as it started: there is nothing left to stop.
		public void Stop(bool stopEndDetection = false, bool skipLinked = false)
		{
		}
	}
}
