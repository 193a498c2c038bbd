/*
 * Compares FaceType values directly and hashes each one by its integer value, for use by BotFace's
 * face offset dictionary.
 */
using System.Collections.Generic;

public class BotFaceFaceTypeComparer : IEqualityComparer<BotFace.FaceType>
{
	public bool Equals(BotFace.FaceType x, BotFace.FaceType y)
	{
		return x == y;
	}

	public int GetHashCode(BotFace.FaceType x)
	{
		return (int)x;
	}

	public static BotFaceFaceTypeComparer instance = new BotFaceFaceTypeComparer();
}
