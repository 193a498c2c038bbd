/*
 * Declares a weaver building type. Its serialisation only forwards to the base class, and its load
 * hook registers nothing.
 */
using UnityEngine;


public class WeaverInfo : BuildingInfo
{
	#region Serialization
	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}
	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}
	#endregion

	#region Static methods
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{ }
	#endregion
}
