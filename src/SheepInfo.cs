/*
 * Sheep definition that adds no serialised fields to AnimalInfo but still consumes a wool
 * production value from older buffers.
 */
using Newtonsoft.Json;
using UnityEngine;

public class SheepInfo : AnimalInfo
{
	[JsonIgnore]
	public int zzz_woolProduction;

	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Logs the bundle version on every deserialise call.
		Debug.LogFormat("Game.instance.currentBundleVersion: {0}", Game.instance.currentBundleVersion);
		// Buffers from bundle versions below 1019 carry an extra int ahead of the base fields.
		// Reading it here keeps the base fields aligned. Serialise never writes it.
		if (Game.instance.currentBundleVersion < 1019)
		{
			offset = DataEncoder.Decode(out zzz_woolProduction, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
