using System.Collections.Generic;

public class AchievementIDComparer : IEqualityComparer<AchievementID>
{
	public static AchievementIDComparer instance = new AchievementIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(AchievementID x, AchievementID y)
	{
		return x == y;
	}

	public int GetHashCode(AchievementID x)
	{
		return (int)x;
	}
}
