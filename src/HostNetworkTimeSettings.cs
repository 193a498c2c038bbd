/*
 * Packs the host's current and target ticks plus two int-to-int tables, ping and fps, into a byte
 * array for sending, and rebuilds them on receipt.
 */
using System;
using System.Collections.Generic;

public class HostNetworkTimeSettings
{
	public int currentTick;

	public int targetTick;

	public Dictionary<int, int> pingDict;

	public Dictionary<int, int> fpsDict;

	/// <summary>
	/// Returns the whole 320-byte buffer, not just the encoded part, so the receiver reads purely
	/// by position. Layout: current tick, target tick, one count taken from pingDict, then the ping
	/// entries, then the fps entries.
	/// </summary>
	public byte[] Serialize()
	{
		int count = pingDict.Count;
		byte[] buffer = new byte[320];
		int destinationOffset = 0;
		destinationOffset = DataEncoder.EncodePure(currentTick, buffer, destinationOffset);
		destinationOffset = DataEncoder.EncodePure(targetTick, buffer, destinationOffset);
		destinationOffset = DataEncoder.EncodePure(pingDict.Count, buffer, destinationOffset);
		destinationOffset = DataEncoder.EncodeIntIntDictPure(pingDict, buffer, destinationOffset);
		destinationOffset = DataEncoder.EncodeIntIntDictPure(fpsDict, buffer, destinationOffset);
		return buffer;
	}

	public static HostNetworkTimeSettings Deserialise(byte[] buffer)
	{
		HostNetworkTimeSettings settings = new HostNetworkTimeSettings();
		int sourceOffset = 0;
		sourceOffset = DataEncoder.DecodePure(out settings.currentTick, buffer, sourceOffset);
		sourceOffset = DataEncoder.DecodePure(out settings.targetTick, buffer, sourceOffset);
		// This single count is used to decode both dictionaries.
		sourceOffset = DataEncoder.DecodePure(out var entryCount, buffer, sourceOffset);
		sourceOffset = DataEncoder.DecodeIntIntDictPure(out settings.pingDict, entryCount, buffer, sourceOffset);
		sourceOffset = DataEncoder.DecodeIntIntDictPure(out settings.fpsDict, entryCount, buffer, sourceOffset);
		return settings;
	}
}
