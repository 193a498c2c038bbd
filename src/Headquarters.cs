/*
 * A building that can never be removed. It queues an HQSpecialInit event both when created and
 * when loaded, so the same setup runs on either path. It treats action 25 as bot creation
 * completing, but only after the base building declines that action. Its name comes from custom
 * meta data when present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Headquarters : Building
{
	public BuildingBotCreationSpecialData botCreationSpecialData;

	/// <summary>
	/// Stored only so it round-trips through saved data; nothing else in this class reads it.
	/// </summary>
	private int zzz_lastEmergencyResourceActivationTimestamp = -1;

	public override void OnCustomCreation(Player owner, Age age, State initialState, FloorIntVector2 rotation, FloorTileLayer mainBaseLayer, FloorIntVector2 mainBaseCoord, List<FloorTileLayer> additionalBaseLayers, List<FloorTileLayer> entranceLayers, bool isFlipped, List<Flag> presetFlags, bool isConstructionPaused)
	{
		base.OnCustomCreation(owner, age, initialState, rotation, mainBaseLayer, mainBaseCoord, additionalBaseLayers, entranceLayers, isFlipped, presetFlags, isConstructionPaused);
		AddEvent(EntityEvent.Type.HQSpecialInit, 0);
	}

	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		AddEvent(EntityEvent.Type.HQSpecialInit, 0);
	}

	public override bool CanRemove(out ValidityResultType resultType)
	{
		resultType = ValidityResultType.None;
		// Refuses removal in every case, with ValidityResultType.None as the reason.
		return false;
	}

	public override bool ProcessAction(int action)
	{
		// Action 25 is handled only when the base class did not consume the action. When the base
		// class handles it, this returns true.
		if (!base.ProcessAction(action))
		{
			if (action == 25)
			{
				botCreationSpecialData.OnBotCreationComplete();
				return true;
			}
			return false;
		}
		return true;
	}

	public override string GetName()
	{
		if (customMetaData != null)
		{
			// When no custom meta data is attached, the name falls back to the type's enum name.
			return customMetaData.name;
		}
		return CustomEnumExt.ToName(typeId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Written before the base building data, and Deserialise must read it back in that same
		// position.
		offset = DataEncoder.Encode(zzz_lastEmergencyResourceActivationTimestamp, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out zzz_lastEmergencyResourceActivationTimestamp, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
