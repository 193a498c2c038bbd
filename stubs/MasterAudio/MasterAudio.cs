// Stand-in for Dark Tonic's MasterAudio (sound is not rebuilt): the static API the game calls. Volumes and bus volumes
// are kept; a sound asked for plays silently and ends at once; no music plays.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		// Also written nested (MasterAudio.SoundGroupAttribute) by some callers.
		public class SoundGroupAttribute : DarkTonic.MasterAudio.SoundGroupAttribute
		{
		}

		static float masterVolumeLevel = 1f;
		static float playlistMasterVolume = 1f;
		static readonly Dictionary<string, float> busVolumes = new Dictionary<string, float>();
		static readonly HashSet<string> pausedBuses = new HashSet<string>();

		public static float MasterVolumeLevel
		{
			get { return masterVolumeLevel; }
			set { masterVolumeLevel = value; }
		}

		public static float PlaylistMasterVolume
		{
			get { return playlistMasterVolume; }
			set { playlistMasterVolume = value; }
		}

		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch);
		}

		public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
		{
			return Play(sType, volumePercentage, pitch) != null;
		}

		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch);
		}

		public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch) != null;
		}

		public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch);
		}

		public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch) != null;
		}

		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch);
		}

		// Sounds end as they start, so there is nothing left to stop or fade.
		public static void StopAllOfSound(string sType)
		{
		}

		public static void StopAllSoundsOfTransform(Transform sourceTrans)
		{
		}

		public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
		{
		}

		public static void FadeOutAllOfSound(string sType, float fadeTime)
		{
		}

		public static void FadeOutSoundGroupOfTransform(Transform sourceTrans, string sType, float fadeTime)
		{
		}

		public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
		{
		}

		public static void SetBusVolumeByName(string busName, float newVolume)
		{
			busVolumes[busName] = newVolume;
		}

		public static void FadeBusToVolume(string busName, float newVolume, float fadeTime)
		{
			busVolumes[busName] = newVolume;
		}

		public static void PauseBus(string busName)
		{
			pausedBuses.Add(busName);
		}

		public static void UnpauseBus(string busName)
		{
			pausedBuses.Remove(busName);
		}

		// No music is played: the playlists have nothing to start, stop, fade or resume.
		public static void StartPlaylist(string playlistName)
		{
		}

		public static void StopPlaylist()
		{
		}

		public static void StopAllPlaylists()
		{
		}

		public static void UnpauseAllPlaylists()
		{
		}

		public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime)
		{
		}

		static PlaySoundResult Play(string sType, float volumePercentage, float? pitch)
		{
			// The sound group names come from scene data the repository lacks (headless they are empty), so every
			// request gets a variation holding its values.
			return new PlaySoundResult(new SoundGroupVariation(volumePercentage, pitch ?? 1f));
		}
	}
}
