/*
 * Encodes a command UID and an ok flag into a 5-byte message and decodes it back.
 */
using System;

public class UserCommandConfirmationMessage
{
	public int userCommandUId;

	public bool isOk;

	public byte[] Serialize()
	{
		byte[] buffer = new byte[5];
		int offset = 0;
		Buffer.BlockCopy(BitConverter.GetBytes(userCommandUId), 0, buffer, offset, 4);
		offset += 4;
		// BitConverter writes a bool as one byte, 1 for true and 0 for false; ToBoolean treats any
		// nonzero byte as true.
		Buffer.BlockCopy(BitConverter.GetBytes(isOk), 0, buffer, offset, 1);
		offset++;
		return buffer;
	}

	public static UserCommandConfirmationMessage Deserialise(byte[] buffer)
	{
		UserCommandConfirmationMessage userCommandConfirmationMessage = new UserCommandConfirmationMessage();
		int startIndex = 0;
		userCommandConfirmationMessage.userCommandUId = BitConverter.ToInt32(buffer, startIndex);
		startIndex += 4;
		userCommandConfirmationMessage.isOk = BitConverter.ToBoolean(buffer, startIndex);
		startIndex++;
		return userCommandConfirmationMessage;
	}
}
