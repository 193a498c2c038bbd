using System.Collections.Generic;

public class ProjectileIDComparer : IEqualityComparer<ProjectileID>
{
	public static ProjectileIDComparer instance = new ProjectileIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(ProjectileID x, ProjectileID y)
	{
		return x == y;
	}

	public int GetHashCode(ProjectileID x)
	{
		return (int)x;
	}
}
