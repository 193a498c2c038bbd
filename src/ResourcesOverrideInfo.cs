using System.Collections.Generic;

public class ResourcesOverrideInfo
{
	public List<ResourceInfo> resources = new List<ResourceInfo>();

	/// <summary>
	/// Stored as plain integers rather than ItemID.
	/// </summary>
	public List<int> disabledResourceIds = new List<int>();
}
