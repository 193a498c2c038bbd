/*
 * Keeps the set of train platform layers next to a track. Saving writes their uids. Loading reads
 * the uids into a pending array, and OnPostDeserialise turns them back into platform references by
 * looking each one up in the game.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class TrackPlatformNeighbourData : EntityDataComponent
{
	public HashSet<TrainPlatformLayer> platforms = new HashSet<TrainPlatformLayer>();

	private int[] ppPlatformUIds;

	#region Initialisation
	public TrackPlatformNeighbourData() : base()
	{
		this.typeId = EntityDataComponent.TypeID.Track_Platform_Neighbours;
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		int i = ppPlatformUIds.Length;
		while(i-->0)
		{
			this.platforms.Add(Game.instance.GetEntityByUId<TrainPlatformLayer>(this.ppPlatformUIds[i]));
		}
	}
	#endregion

	#region Update

	public void AddTrainPlatform(TrainPlatformLayer platformLayer)
	{
		// HashSet.Add ignores a layer that is already present, and Remove ignores one that is
		// absent.
		this.platforms.Add(platformLayer);
	}

	public void RemoveTrainPlatform(TrainPlatformLayer platformLayer)
	{
		this.platforms.Remove(platformLayer);
	}
	#endregion

	#region Serialisation

	public override int Serialise(byte[] buffer, int offset)
	{
		// A HashSet has no fixed order, so the saved uids may come out in any order; each layer
		// appears only once.
		int[] uIds = new int[this.platforms.Count];
		int i = 0;
		foreach(TrainPlatformLayer platformLayer in this.platforms)
		{
			uIds[i] = platformLayer.uid;
			i++;
		}
		offset = DataEncoder.Encode(uIds, buffer, offset);

		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
	
		offset = DataEncoder.Decode(out this.ppPlatformUIds, buffer, offset);

		return offset;
	}
	#endregion
}
