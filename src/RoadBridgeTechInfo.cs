/*
 * Defines a tech type with no fields of its own, whose Serialise and Deserialise pass straight
 * through to the base TechInfo.
 */
using UnityEngine;

public class RoadBridgeTechInfo : TechInfo
{
	#region Methods

	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}

	#endregion
}
