/*
 * Serves as the base type for links in the transport network and can be queued directly in a
 * FastPriorityQueue. Its defaults are permissive: every item is accepted, nothing is banned, the
 * cost is 1, endpoints are null and coordinates are zero. Subclasses override these for real
 * links. Each instance takes a fresh uid from a game-wide counter when created, and the uid is
 * saved after any subclass data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priority_Queue;

public class TransportConnection : FastPriorityQueueNode, IExtSerialisable, ISerialisable
{
	public int uid;
	/// <summary>
	/// Filled only when loading bundles up to 945.
	/// </summary>
	private List<TransportConnectionRule> zzz_rules;
	public bool hasRecordedCost;
	
	public enum Type
	{
		BASE,
		ROAD,
		TRACK,
		SEA,
		BUILDING,
		BUILDING_FLAG,
	}
	
	public Type type;
	
	public virtual byte byteTypeId
	{
		get
		{
			return (byte)Type.BASE; 
		} 

		set
		{
		}
	}
	
	/// <summary>
	/// If the counter is 41, this connection gets uid 41 and the counter moves to 42.
	/// </summary>
	public virtual void OnCreation()
	{
		this.uid = Game.instance.currentTransportConnectionUIdCounter;
		Game.instance.currentTransportConnectionUIdCounter++;
	}
	
	public virtual void OnPostDeserialise(bool shouldReport)
	{
	}
	
	public virtual void OnProcess()
	{
	}
	
	public virtual void AdjustTrafficCost(int trafficCostChange)
	{
	}
	
	public virtual Flag GetStartFlag()
	{
		return null;
	}
	
	public virtual Flag GetEndFlag()
	{
		return null;
	}
	
	public virtual Building GetStartBuilding()
	{
		return null;
	}
	
	public virtual Building GetEndBuilding()
	{
		return null;
	}
	
	public virtual FloorIntVector2 GetStartCoord()
	{
		return FloorIntVector2.ZERO;
	}
	
	public virtual FloorIntVector2 GetEndCoord()
	{
		return FloorIntVector2.ZERO;
	}
	
	public virtual bool IsValidNextConnection()
	{
		return true;
	}
	
	public virtual bool IsValidNextSourcingConnection()
	{
		return true;
	}
	
	public virtual int GetOtherUId(Entity entity)
	{
		return -1;
	}
	
	public virtual bool DoesAcceptAtStart(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return true;
	}
	
	public virtual bool DoesAcceptAtEnd(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return true;
	}
	
	public virtual bool DoesAcceptAtAll(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return true;
	}
	
	public virtual bool IsBannedExceptForStorageAtStart(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return false;
	}

	public virtual bool IsBannedExceptForStorage(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return false;
	}
	
	public virtual void RecordCost(int newCost)
	{
	}
	
	public virtual int GetCost(ItemID itemTypeId)
	{
		return 1;
	}
	
	public override string ToString()
	{
		return "[BASE TRANSPORT CONNECTION]";
	}

	/// <summary>
	/// Subclasses write their own fields first and then call this method, so the uid comes last in
	/// the record.
	/// </summary>
	public virtual int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.uid, buffer, offset);
		return offset;
	}

	/// <summary>
	/// Rules stored in bundles up to 945 are decoded so the offset moves past them.
	/// </summary>
	public virtual int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.uid, buffer, offset);
		if (Game.instance.currentBundleVersion <= 945)
		{
			offset = DataEncoder.DecodeList(out this.zzz_rules, buffer, offset);
		}
		
		return offset;
	}
}
