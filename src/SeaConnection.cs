/*
 * Models a sea link between two port buildings, served by a boat and one of its vehicle stops. Its
 * travel cost starts as a distance estimate plus a fixed port-handling buffer, and recorded
 * journeys replace it with a rolling average of the last five times. Saved references are stored
 * as uids and turned back into objects through Game.instance in OnPostDeserialise or OnProcess.
 * Item acceptance and ban checks combine the vehicle stop, the start port and the end port.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class SeaConnection : TransportConnection
{
	public Building startPort;
	public Building endPort;
	public TransportBoat boat;
	public VehicleStop vehicleStop;
	
	// Post Deserialise
	private int ppStartPortUId = -1;
	/// <summary>
	/// Like the start-port id, -1 means no id was loaded; Deserialise fills these and the post-load
	/// methods resolve them into objects.
	/// </summary>
	private int ppEndPortUId = -1;
	private int ppBoatUId = -1;
	private int ppVehicleStopUId = -1;
	
	public int zzz_uid;
	
	/// <summary>
	/// The value GetCost returns: the distance estimate until RecordCost runs, then the mean of the
	/// recent journeys.
	/// </summary>
	private int averageCostTicks;
	private int RECENT_JOURNEY_COUNT = 5;
	/// <summary>
	/// Holds at most RECENT_JOURNEY_COUNT journey times, oldest first.
	/// </summary>
	private Queue<int> mostRecentCostTicks = new Queue<int>();
	
	/// <summary>
	/// The setter discards its value, so the type id always reads as SEA.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return (byte)Type.SEA; 
		} 

		set
		{
		}
	}
	
	public SeaConnection()
	{
		this.type = Type.SEA;
	}
	
	/// <summary>
	/// The base call assigns the uid. The cost estimate is skipped for conversions or when a port
	/// is missing, leaving averageCostTicks at 0 until a journey is recorded.
	/// </summary>
	public void OnCreation(TransportBoat boat, VehicleStop vehicleStop, Building startPort, Building endPort, bool isConversionFromOldGame = false)
	{
		base.OnCreation();
		
		this.boat = boat;
		this.vehicleStop = vehicleStop;
		
		this.startPort = startPort;
		this.endPort = endPort;
		
		if (!isConversionFromOldGame
			&& this.startPort != null
			&& this.endPort != null
			)
		{
			this.CalculateBaseTickCost();
		}
	}
	
	/// <summary>
	/// The vehicle stop is looked up on the boat, so the boat has to be resolved first and the stop
	/// stays unset if it is not found.
	/// </summary>
	public override void OnPostDeserialise(bool shouldReport)
	{
		base.OnPostDeserialise(shouldReport);
		
		if (this.ppStartPortUId != -1)
		{
			this.startPort = Game.instance.GetEntityByUId<Building>(this.ppStartPortUId);
		}
			
		if (this.ppEndPortUId != -1)
		{
			this.endPort = Game.instance.GetEntityByUId<Building>(this.ppEndPortUId);
		}
		
		if (this.ppBoatUId != -1)
		{
			this.boat = Game.instance.GetEntityByUId<TransportBoat>(this.ppBoatUId);
		}
		
		if (this.ppVehicleStopUId != -1
			&& this.boat != null
			)
		{
			this.vehicleStop = this.boat.FindVehicleStopByUId(this.ppVehicleStopUId);
		}
	}
	
	public override void OnProcess()
	{
		if (this.ppStartPortUId != -1)
		{
			this.startPort = Game.instance.GetEntityByUId<Building>(this.ppStartPortUId);
		}
			
		if (this.ppEndPortUId != -1)
		{
			this.endPort = Game.instance.GetEntityByUId<Building>(this.ppEndPortUId);
		}
		
		if (this.ppBoatUId != -1)
		{
			this.boat = Game.instance.GetEntityByUId<TransportBoat>(this.ppBoatUId);
		}
		
		if (this.ppVehicleStopUId != -1
			&& this.boat != null
			)
		{
			this.vehicleStop = this.boat.FindVehicleStopByUId(this.ppVehicleStopUId);
		}
	}

	public void CalculateBaseTickCost()
	{
		float distance = FloorIntVector2.Distance(this.startPort.occupierData.mainBaseLayer.coord, this.endPort.occupierData.mainBaseLayer.coord);
		// A distance of 40.7 gives 40 * 30 + 1200 = 2400 ticks.
		this.averageCostTicks = Mathf.FloorToInt(distance) * 30 + 1200; // Buffer for port processing.
	}

	public override Building GetStartBuilding()
	{
		return this.startPort;
	}

	public override Building GetEndBuilding()
	{
		return this.endPort;
	}
	
	public override FloorIntVector2 GetStartCoord()
	{
		return this.startPort.occupierData.mainBaseLayer.coord;
	}

	public override FloorIntVector2 GetEndCoord()
	{
		return this.endPort.occupierData.mainBaseLayer.coord;
	}
	
	/// <summary>
	/// An item is accepted only if the vehicle stop, the start port's outgoing side and the end
	/// port's incoming side all accept it.
	/// </summary>
	public override bool DoesAcceptAtAll(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (!this.vehicleStop.DoesAcceptAtAll(itemTypeId))
		{
			return false;
		}
		
		if (!this.startPort.DoesAcceptOutgoingItemAtAll(itemTypeId))
		{
			return false;
		}
		
		if (!this.endPort.DoesAcceptIncomingItemAtAll(itemTypeId))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// A ban on any one of the three parts bans the whole connection.
	/// </summary>
	public override bool IsBannedExceptForStorage(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (this.vehicleStop.IsBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
			
		if (this.startPort.IsOutgoingBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
		
		if (this.endPort.IsIncomingBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only an end port that exists and is under construction rejects the connection; a null end
	/// port passes.
	/// </summary>
	public override bool IsValidNextConnection()
	{
		if (this.endPort != null
			&& this.endPort.IsUnderConstruction()
			)
		{
			return false;
		}
		
		return true;
	}
	
	public override bool IsValidNextSourcingConnection()
	{
		if (this.startPort != null
			&& this.startPort.IsUnderConstruction()
			)
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// The queue is never empty when divided, because a value is added first. With 100, 200, 300,
	/// 400 and 500 stored, recording 600 drops 100 and the average becomes 2000 / 5 = 400.
	/// </summary>
	public override void RecordCost(int ticksTaken)
	{
		this.mostRecentCostTicks.Enqueue(ticksTaken);
		if (this.mostRecentCostTicks.Count > this.RECENT_JOURNEY_COUNT)
		{
			this.mostRecentCostTicks.Dequeue();
		}
		
		int count = this.mostRecentCostTicks.Count;
		int costSoFar = 0;
		foreach (int costTicks in this.mostRecentCostTicks)
		{
			costSoFar += costTicks;
		}
		this.averageCostTicks = Mathf.FloorToInt(costSoFar / (float)count);
		this.hasRecordedCost = true;
	}

	public override int GetCost(ItemID itemTypeId)
	{
		return this.averageCostTicks;
	}

	public override string ToString()
	{
		return ReusableData.FormatString($"[SEA CONNECTION][{{0}}][{{1}}] Start: {{2}}, End:{{3}}, boat:{{4}}, cost:{{5}}", 
			this.uid,
			this.GetHashCode(),
			this.startPort != null ? this.startPort.ToString() : "-",
			this.endPort != null ? this.endPort.ToString() : "-",
			this.boat != null ? this.boat.ToString() : "-",
			this.averageCostTicks
			);
	}

	/// <summary>
	/// Writes a live object's uid, or the unresolved pending id if the object is null, so a missing
	/// reference round-trips unchanged. These fields are written before the base uid, and
	/// Deserialise reads them in the same order.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.zzz_uid, buffer, offset);
		
		offset = DataEncoder.Encode(this.startPort != null ? this.startPort.uid : this.ppStartPortUId, buffer, offset);
		offset = DataEncoder.Encode(this.endPort != null ? this.endPort.uid : this.ppEndPortUId, buffer, offset);
		
		offset = DataEncoder.Encode(this.boat != null ? this.boat.uid : this.ppBoatUId, buffer, offset);
		offset = DataEncoder.Encode(this.vehicleStop != null ? this.vehicleStop.uid : this.ppVehicleStopUId, buffer, offset);
		
		offset = DataEncoder.Encode(this.averageCostTicks, buffer, offset);
		offset = DataEncoder.Encode(this.mostRecentCostTicks, buffer, offset);
		
		offset = DataEncoder.Encode(this.hasRecordedCost, buffer, offset);
		
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Saves older than bundle 537 have no vehicle stop id, and saves older than 590 have no
	/// journey history or flag. Those fields keep their defaults: -1, an empty queue and false.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.zzz_uid, buffer, offset);
		
		offset = DataEncoder.Decode(out this.ppStartPortUId, buffer, offset);
		offset = DataEncoder.Decode(out this.ppEndPortUId, buffer, offset);
		
		offset = DataEncoder.Decode(out this.ppBoatUId, buffer, offset);
		if (SaveGameManager.currentDeserialiseBundleVersion >= 537)
		{
			offset = DataEncoder.Decode(out this.ppVehicleStopUId, buffer, offset);
		}
		offset = DataEncoder.Decode(out this.averageCostTicks, buffer, offset);
		if (SaveGameManager.currentDeserialiseBundleVersion >= 590)
		{
			offset = DataEncoder.Decode(out this.mostRecentCostTicks, buffer, offset);
			offset = DataEncoder.Decode(out this.hasRecordedCost, buffer, offset);
		}
		
		return base.Deserialise(buffer, offset);
	}
}
