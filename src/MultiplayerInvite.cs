/*
 * Carries a multiplayer invitation (game id, title, inviter name, new-game flag and DLC1 flag) as
 * a byte stream, and GetSerialisationStr produces Base64 text of it. Serialise and Deserialise use
 * one fixed field order, and no field is gated by bundleVersion.
 */
using System;
using UnityEngine;

public class MultiplayerInvite : ISerialisable
{
	public int bundleVersion;
	public string gameId;
	public string gameTitle;
	public bool isNewGame;
	public string inviterName;
	public bool isDLC1;

	public string GetSerialisationStr()
	{
		// Uses the same shared upload buffer as the game settings and copies out only the bytes
		// written before encoding.
		var buffer = ResourceSingleton<SaveGameManager>.Instance.tempMultiplayerUploadBuffer;
		var bufferPos = SerialiseUtils.GetSerialisation(this, buffer);

		var outBuf = new byte[bufferPos];
		Array.Copy(buffer, 0, outBuf, 0, bufferPos);

		var ret = Convert.ToBase64String(outBuf);

		return ret;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// Always serialise bundle version first
		offset = DataEncoder.Encode(bundleVersion, buffer, offset);

		offset = DataEncoder.Encode(gameId, buffer, offset);
		offset = DataEncoder.Encode(gameTitle, buffer, offset);
		offset = DataEncoder.Encode(isNewGame, buffer, offset);
		offset = DataEncoder.Encode(inviterName, buffer, offset);
		offset = DataEncoder.Encode(isDLC1, buffer, offset);

		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		// Always deserialise bundle version first
		offset = DataEncoder.Decode(out bundleVersion, buffer, offset);

		offset = DataEncoder.Decode(out gameId, buffer, offset);
		offset = DataEncoder.Decode(out gameTitle, buffer, offset);
		offset = DataEncoder.Decode(out isNewGame, buffer, offset);
		offset = DataEncoder.Decode(out inviterName, buffer, offset);
		offset = DataEncoder.Decode(out isDLC1, buffer, offset);

		return offset;
	}
}
