/*
 * Boat subclass with no added fields; serialisation defers to BoatInfo and its empty OnInit
 * registers nothing.
 */
using UnityEngine;

public class TankerBoatInfo : BoatInfo
{
	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}

	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
	}
}
