// Stand-in for Dark Tonic's MasterAudio SoundGroupAttribute: marks a string field as naming a sound group.
using System;

namespace DarkTonic.MasterAudio
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SoundGroupAttribute : Attribute
	{
	}
}
