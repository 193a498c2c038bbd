/*
 * Packs a tick pair, an fps value and a ping value into a fixed 16-byte message and rebuilds them
 * from one.
 */
using System;

public class NetworkTimeSettings
{
	public int currentTick;

	public int targetTick;

	public int fps;

	public int ping;

	/// <summary>
	/// Four 4-byte ints in the machine's native byte order: currentTick at bytes 0 to 3, targetTick
	/// 4 to 7, fps 8 to 11, ping 12 to 15; Deserialise must use the same offsets.
	/// </summary>
	public byte[] Serialize()
	{
		byte[] buffer = new byte[16];
		int offset = 0;
		Buffer.BlockCopy(BitConverter.GetBytes(currentTick), 0, buffer, offset, 4);
		offset += 4;
		Buffer.BlockCopy(BitConverter.GetBytes(targetTick), 0, buffer, offset, 4);
		offset += 4;
		Buffer.BlockCopy(BitConverter.GetBytes(fps), 0, buffer, offset, 4);
		offset += 4;
		Buffer.BlockCopy(BitConverter.GetBytes(ping), 0, buffer, offset, 4);
		return buffer;
	}

	public static NetworkTimeSettings Deserialise(byte[] buffer)
	{
		NetworkTimeSettings networkTimeSettings = new NetworkTimeSettings();
		int startIndex = 0;
		networkTimeSettings.currentTick = BitConverter.ToInt32(buffer, startIndex);
		startIndex += 4;
		networkTimeSettings.targetTick = BitConverter.ToInt32(buffer, startIndex);
		startIndex += 4;
		networkTimeSettings.fps = BitConverter.ToInt32(buffer, startIndex);
		startIndex += 4;
		networkTimeSettings.ping = BitConverter.ToInt32(buffer, startIndex);
		startIndex += 4;
		return networkTimeSettings;
	}
}
