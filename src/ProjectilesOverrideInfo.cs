using System.Collections.Generic;

public class ProjectilesOverrideInfo
{
	public List<ProjectileInfo> projectiles = new List<ProjectileInfo>();

	/// <summary>
	/// Stored as plain integers rather than ProjectileID.
	/// </summary>
	public List<int> disabledProjectileIds = new List<int>();
}
