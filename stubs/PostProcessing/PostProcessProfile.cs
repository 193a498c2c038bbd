// Stand-in for Unity's Post Processing Stack v2 profile (nothing is rendered): holds one settings object per effect,
// made when first asked for.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	[Serializable]
	public sealed class PostProcessProfile
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		public T GetSetting<T>() where T : PostProcessEffectSettings, new()
		{
			foreach (PostProcessEffectSettings setting in settings)
			{
				if (setting is T found)
				{
					return found;
				}
			}
			var added = new T();
			settings.Add(added);
			return added;
		}
	}
}
