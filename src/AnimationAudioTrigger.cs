/*
 * Declares a serializable AnimationTrigger subtype that adds no members of its own.
 */
using UnityEngine;
using Newtonsoft.Json;
using DarkTonic.MasterAudio;

[System.Serializable]
public class AnimationAudioTrigger : AnimationTrigger
{
}
