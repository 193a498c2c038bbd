using System.Collections;
using UnityEngine;

namespace MiroRix.UI.Extensions
{
	public static class WaitExtensions
	{
		/// <summary>
		/// Waits this many seconds of real time, so it still ends while the game is paused.
		/// </summary>
		public static IEnumerator WaitForRealSeconds(this float seconds)
		{
			float endTime = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < endTime)
			{
				yield return null;
			}
		}
	}
}
