// Stand-in for Unity's Post Processing Stack v2 effect settings (nothing is rendered): each effect's on/off switch
// and parameters.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
	[Serializable]
	public class PostProcessEffectSettings
	{
		public bool active = true;
	}

	[Serializable]
	public class FloatParameter
	{
		public float value;
	}

	[Serializable]
	public sealed class DepthOfField : PostProcessEffectSettings
	{
		public FloatParameter focusDistance = new FloatParameter { value = 10f };
		public FloatParameter focalLength = new FloatParameter { value = 50f };
	}

	[Serializable]
	public sealed class Vignette : PostProcessEffectSettings
	{
	}

	[Serializable]
	public sealed class AmbientOcclusion : PostProcessEffectSettings
	{
	}
}
