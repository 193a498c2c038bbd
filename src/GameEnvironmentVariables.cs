/*
 * Keeps the per-game view state: the camera pose at game start, the current camera pose, a
 * fog-of-war flag and the set of player ids whose territory is shown. It also writes that state to
 * a byte buffer and reads it back. InitGame takes the start pose from the live camera, but only
 * for new games. Refresh copies the live camera pose into the stored fields and Apply pushes it
 * back through CameraManager, so a save holds the live view only if Refresh ran before Serialise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameEnvironmentVariables : ISerialisable
{
	public Vector3 gameStartCamPosition;

	public Vector3 gameStartCamRotation;

	public Vector3 camPosition;

	public Vector3 camRotation;

	/// <summary>
	/// Holds byte gameIds; as a set, each player id appears at most once.
	/// </summary>
	private HashSet<byte> territoryVisiblePlayerIds = new HashSet<byte>();

	/// <summary>
	/// Fog of war starts on for a new instance; Deserialise overwrites it.
	/// </summary>
	private bool isFogOfWar = true;

	public void InitGame(bool isLoadGame)
	{
		// On a loaded game the start pose comes from Deserialise, so the current camera must not
		// replace it.
		if (!isLoadGame)
		{
			this.gameStartCamPosition = CameraManager.instance.cam.transform.position;
			// Rotation is stored as Euler angles, not as a quaternion.
			this.gameStartCamRotation = CameraManager.instance.cam.transform.rotation.eulerAngles;
		}
	}

	public void Apply()
	{
		CameraManager.instance.SetPresetCamLocation(this.camPosition, this.camRotation);
	}

	public void Refresh()
	{
		this.camPosition = CameraManager.instance.cam.transform.position;
		this.camRotation = CameraManager.instance.cam.transform.rotation.eulerAngles;
	}

	public bool IsPlayerTerritoryVisible(Player player)
	{
		// A null player counts as not visible instead of throwing.
		return player != null && this.territoryVisiblePlayerIds.Contains(player.gameId);
	}

	public void SetPlayerTerritoryVisibility(Player player, bool isOn)
	{
		// Player must be non-null here. The Contains checks make repeated calls with the same flag
		// do nothing.
		if (isOn && !this.territoryVisiblePlayerIds.Contains(player.gameId))
		{
			this.territoryVisiblePlayerIds.Add(player.gameId);
			return;
		}
		if (!isOn && this.territoryVisiblePlayerIds.Contains(player.gameId))
		{
			this.territoryVisiblePlayerIds.Remove(player.gameId);
		}
	}

	public bool IsFogWar()
	{
		return this.isFogOfWar;
	}

	public void ToggleFogOfWar()
	{
		this.SetFogOfWar(!this.isFogOfWar);
	}

	public void SetFogOfWar(bool isOn)
	{
		this.isFogOfWar = isOn;
	}

	/// <summary>
	/// This field order is the stored layout, and Deserialise must read the fields in exactly this
	/// order.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.gameStartCamPosition, buffer, offset);
		offset = DataEncoder.Encode(this.gameStartCamRotation, buffer, offset);
		offset = DataEncoder.Encode(this.camPosition, buffer, offset);
		offset = DataEncoder.Encode(this.camRotation, buffer, offset);
		offset = DataEncoder.Encode(this.isFogOfWar, buffer, offset);
		offset = DataEncoder.Encode(this.territoryVisiblePlayerIds, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		// Saves from bundle versions below 280 lack the two start-camera vectors, so those fields
		// keep whatever they already held.
		if (Game.instance.currentBundleVersion >= 280)
		{
			offset = DataEncoder.Decode(out this.gameStartCamPosition, buffer, offset);
			offset = DataEncoder.Decode(out this.gameStartCamRotation, buffer, offset);
		}
		offset = DataEncoder.Decode(out this.camPosition, buffer, offset);
		offset = DataEncoder.Decode(out this.camRotation, buffer, offset);
		offset = DataEncoder.Decode(out this.isFogOfWar, buffer, offset);
		offset = DataEncoder.Decode(out this.territoryVisiblePlayerIds, buffer, offset);
		return offset;
	}
}
