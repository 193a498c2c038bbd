using System.Collections.Generic;

public class NaturalResourcesOverrideInfo
{
	public List<NaturalResourceInfo> naturalResources = new List<NaturalResourceInfo>();

	/// <summary>
	/// Stored as plain integers rather than NaturalResourceID.
	/// </summary>
	public List<int> disabledNaturalResourceIds = new List<int>();
}
