/*
 * Encodes a command UID and a game time mark as two native-order ints in an 8-byte message, and
 * decodes them back.
 */
using System;

public class UserCommandNotificationMessage
{
	public int userCommandUId;

	public int gameTimeMark;

	public byte[] Serialize()
	{
		byte[] buffer = new byte[8];
		int offset = 0;
		Buffer.BlockCopy(BitConverter.GetBytes(userCommandUId), 0, buffer, offset, 4);
		offset += 4;
		Buffer.BlockCopy(BitConverter.GetBytes(gameTimeMark), 0, buffer, offset, 4);
		offset += 4;
		return buffer;
	}

	/// <summary>
	/// Expects at least 8 bytes, reading the UID from bytes 0 to 3 and the time mark from bytes 4
	/// to 7; a shorter buffer makes BitConverter throw.
	/// </summary>
	public static UserCommandNotificationMessage Deserialise(byte[] buffer)
	{
		UserCommandNotificationMessage userCommandNotificationMessage = new UserCommandNotificationMessage();
		int startIndex = 0;
		userCommandNotificationMessage.userCommandUId = BitConverter.ToInt32(buffer, startIndex);
		startIndex += 4;
		userCommandNotificationMessage.gameTimeMark = BitConverter.ToInt32(buffer, startIndex);
		startIndex += 4;
		return userCommandNotificationMessage;
	}
}
