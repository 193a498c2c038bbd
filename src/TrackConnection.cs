/*
 * Models a rail link between two station buildings, served by a train and one of its vehicle
 * stops. Its cost starts as a plain distance estimate and is replaced by a rolling average of the
 * last five recorded journey times. Saved references are kept as uids and resolved through
 * Game.instance after loading. Item acceptance and bans combine the vehicle stop and both
 * stations. Loading an older bundle drops the stored journey history but keeps the stored average.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class TrackConnection : TransportConnection
{
	public Building startStation;
	public Building endStation;
	public Train train;
	public VehicleStop vehicleStop;
	
	public int zzz_uid;
	
	private int averageCostTicks;
	private const int RECENT_JOURNEY_COUNT = 5;
	private Queue<int> mostRecentCostTicks = new Queue<int>();
	
	public override byte byteTypeId
	{
		get
		{
			return (byte)Type.TRACK; 
		} 

		set
		{
		}
	}
	
	// Post Deserialise
	private int ppStartStationUId = -1;
	/// <summary>
	/// Pending ids read by Deserialise; -1 means none, and the post-load methods resolve them into
	/// objects.
	/// </summary>
	private int ppEndStationUId = -1;
	private int ppTrainUId = -1;
	private int ppVehicleStopUId = -1;
	
	public TrackConnection()
	{
		this.type = Type.TRACK;
	}
	
	/// <summary>
	/// The base call assigns the uid. Without both stations, or when converting, no estimate is
	/// made and the cost stays 0 until a journey is recorded.
	/// </summary>
	public void OnCreation(Train train, VehicleStop vehicleStop, Building startStation, Building endStation, bool isConversionFromOldGame = false)
	{
		base.OnCreation();
		
		this.train = train;
		this.vehicleStop = vehicleStop;
		
		this.startStation = startStation;
		this.endStation = endStation;
		
		if (!isConversionFromOldGame
			&& this.startStation != null
			&& this.endStation != null
			)
		{
			this.CalculateBaseTickCost();
		}
	}

	/// <summary>
	/// The train must be resolved before its vehicle stop can be found by uid.
	/// </summary>
	public override void OnPostDeserialise(bool shouldReport)
	{
		base.OnPostDeserialise(shouldReport);
		
		if (this.ppStartStationUId != -1)
		{
			this.startStation = Game.instance.GetEntityByUId<Building>(this.ppStartStationUId);
		}
			
		if (this.ppEndStationUId != -1)
		{
			this.endStation = Game.instance.GetEntityByUId<Building>(this.ppEndStationUId);
		}
		
		if (this.ppTrainUId != -1)
		{
			this.train = Game.instance.GetEntityByUId<Train>(this.ppTrainUId);
		}
		
		if (this.ppVehicleStopUId != -1
			&& this.train != null
			)
		{
			this.vehicleStop = this.train.FindVehicleStopByUId(this.ppVehicleStopUId);
		}
		
		// averageCostTicks is kept, so GetCost still returns the loaded value, but the next
		// RecordCost averages only journeys recorded after loading.
		if (Game.instance.currentBundleVersion < 1472)
		{
			this.mostRecentCostTicks.Clear(); // Old cost was bugged and was not always recorded.
		}
	}
	
	/// <summary>
	/// Repeats the post-load reference resolution without calling the base method.
	/// </summary>
	public override void OnProcess()
	{
		if (this.ppStartStationUId != -1)
		{
			this.startStation = Game.instance.GetEntityByUId<Building>(this.ppStartStationUId);
		}
			
		if (this.ppEndStationUId != -1)
		{
			this.endStation = Game.instance.GetEntityByUId<Building>(this.ppEndStationUId);
		}
		
		if (this.ppTrainUId != -1)
		{
			this.train = Game.instance.GetEntityByUId<Train>(this.ppTrainUId);
		}
		
		if (this.ppVehicleStopUId != -1
			&& this.train != null
			)
		{
			this.vehicleStop = this.train.FindVehicleStopByUId(this.ppVehicleStopUId);
		}
	}

	public void CalculateBaseTickCost()
	{
		float distance = FloorIntVector2.Distance(this.startStation.occupierData.mainBaseLayer.coord, this.endStation.occupierData.mainBaseLayer.coord);
		// Unlike sea links, no handling buffer is added: a distance of 40.7 gives 1200 ticks.
		this.averageCostTicks = Mathf.FloorToInt(distance) * 30;
	}

	public override Building GetStartBuilding()
	{
		return this.startStation;
	}

	public override Building GetEndBuilding()
	{
		return this.endStation;
	}
	
	public override FloorIntVector2 GetStartCoord()
	{
		return this.startStation.occupierData.mainBaseLayer.coord;
	}

	public override FloorIntVector2 GetEndCoord()
	{
		return this.endStation.occupierData.mainBaseLayer.coord;
	}

	/// <summary>
	/// All three parts must accept the item; rejection by any one returns false.
	/// </summary>
	public override bool DoesAcceptAtAll(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (!this.vehicleStop.DoesAcceptAtAll(itemTypeId))
		{
			return false;
		}
		
		if (!this.startStation.DoesAcceptOutgoingItemAtAll(itemTypeId))
		{
			return false;
		}
		
		if (!this.endStation.DoesAcceptIncomingItemAtAll(itemTypeId))
		{
			return false;
		}

		return true;
	}
	
	public override bool IsBannedExceptForStorage(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (this.vehicleStop.IsBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
			
		if (this.startStation.IsOutgoingBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
		
		if (this.endStation.IsIncomingBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only an existing end station under construction makes this an invalid next step.
	/// </summary>
	public override bool IsValidNextConnection()
	{
		if (this.endStation != null
			&& this.endStation.IsUnderConstruction()
			)
		{
			return false;
		}
		
		return true;
	}
	
	public override bool IsValidNextSourcingConnection()
	{
		if (this.startStation != null
			&& this.startStation.IsUnderConstruction()
			)
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// The window is capped at five: from 10, 20, 30, 40 and 50, recording 60 drops 10 and sets the
	/// average to 200 / 5 = 40.
	/// </summary>
	public override void RecordCost(int ticksTaken)
	{
		this.mostRecentCostTicks.Enqueue(ticksTaken);
		if (this.mostRecentCostTicks.Count > RECENT_JOURNEY_COUNT)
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
		// The placeholders are matched by index, not by position, so {4} is the GetCost string and
		// {5} the raw field; the two show the same number here.
		return ReusableData.FormatString($"[TRACK CON][{{0}}] cost:{{4}}, baseCost:{{5}}, Start:{{1}}, End:{{2}}, train:{{3}}",
			this.uid,
			this.startStation != null ? this.startStation.ToString() : "-",
			this.endStation != null ? this.endStation.ToString() : "-",
			this.train != null ? this.train.ToString() : "-",
			this.GetCost(ItemID._ALL_ITEMS).ToString(),
			this.averageCostTicks
			);
	}

	/// <summary>
	/// Unresolved references fall back to their pending ids. The field order must stay in step with
	/// Deserialise, with the base uid written last.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.zzz_uid, buffer, offset);
		
		offset = DataEncoder.Encode(this.startStation != null ? this.startStation.uid : this.ppStartStationUId, buffer, offset);
		offset = DataEncoder.Encode(this.endStation != null ? this.endStation.uid : this.ppEndStationUId, buffer, offset);
		
		offset = DataEncoder.Encode(this.train != null ? this.train.uid : this.ppTrainUId, buffer, offset);
		offset = DataEncoder.Encode(this.vehicleStop != null ? this.vehicleStop.uid : this.ppVehicleStopUId, buffer, offset);
		
		offset = DataEncoder.Encode(this.averageCostTicks, buffer, offset);
		offset = DataEncoder.Encode(this.mostRecentCostTicks, buffer, offset);
		
		offset = DataEncoder.Encode(this.hasRecordedCost, buffer, offset);
		
		return base.Serialise(buffer, offset);;
	}

	/// <summary>
	/// The vehicle stop id is present only from bundle 537, and the history and flag only from 590;
	/// older data keeps the defaults.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.zzz_uid, buffer, offset);
		
		offset = DataEncoder.Decode(out this.ppStartStationUId, buffer, offset);
		offset = DataEncoder.Decode(out this.ppEndStationUId, buffer, offset);
		
		offset = DataEncoder.Decode(out this.ppTrainUId, buffer, offset);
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
