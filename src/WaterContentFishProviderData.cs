/*
 * Manages which fishing boat may use a water spot. One expected boat may be on its way, one active
 * boat may be docked, and other boats wait in queueing locations around the spot. A boat moves
 * from expected to active; once neither is set, RecheckQueue sends the boat that started queueing
 * earliest. Each role subscribes a handler to the boat's onDestroyed event, so a destroyed boat
 * frees its slot. Loading stores uids first, and OnPostDeserialise resolves them and moves boats
 * from the older queue list into queueing locations.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterContentFishProviderData : EntityDataComponent
{
	public WaterContentFishProviderDataInfo.LocationType locationType;

	/// <summary>
	/// The boat docked and fishing. OnBoatDock sets it, and it is cleared on undock or when the
	/// boat is destroyed.
	/// </summary>
	public Entity activeBoat;

	/// <summary>
	/// Used only while loading: boats read from the older queue list are placed into queueing
	/// locations and this queue is then emptied.
	/// </summary>
	public Queue<Entity> zzz_queuedBoats;

	public List<Entity> zzz_expectedBoats;

	/// <summary>
	/// The boat sent to the spot that has not yet docked.
	/// </summary>
	public Entity expectedBoat;

	public List<WaterContentFishProviderQueueingLocation> queueingLocations;

	/// <summary>
	/// Cached from the fishing boat info and used as the clearance for sea-route checks.
	/// </summary>
	private int ccBoatHeight;

	/// <summary>
	/// The pp fields hold uids read by Deserialise until OnPostDeserialise resolves them. -1 means
	/// no boat.
	/// </summary>
	private int ppActiveBoatUId = -1;

	private Queue<int> ppQueuedBoatUIds;

	private int[] ppExpectedBoatUIds;

	private int ppExpectedBoatUId = -1;

	/// <summary>
	/// Eight candidate spots around the main base tile, one every 45 degrees: three tiles out along
	/// the axes and two tiles out on each diagonal.
	/// </summary>
	private List<FloorIntVector2> queueingLocationOffsets = new List<FloorIntVector2>
	{
		new FloorIntVector2(0, 3),
		new FloorIntVector2(2, 2),
		new FloorIntVector2(3, 0),
		new FloorIntVector2(2, -2),
		new FloorIntVector2(0, -3),
		new FloorIntVector2(-2, -2),
		new FloorIntVector2(-3, 0),
		new FloorIntVector2(-2, 2)
	};

	/// <summary>
	/// Scratch list reused by several methods below to avoid allocation. Its contents are valid
	/// only until the next such call.
	/// </summary>
	private List<WaterContentFishProviderQueueingLocation> tempQueuingLocations = new List<WaterContentFishProviderQueueingLocation>();

	public WaterContentFishProviderDataInfo GetInfo()
	{
		return GetInfo<WaterContentFishProviderDataInfo>();
	}

	public WaterContentFishProviderData()
	{
		zzz_queuedBoats = new Queue<Entity>();
		zzz_expectedBoats = new List<Entity>();
		queueingLocations = new List<WaterContentFishProviderQueueingLocation>();
		typeId = TypeID.WaterContent_Fish_Provider;
	}

	public override void OnCreation(Entity entity)
	{
		locationType = this.GetInfo<WaterContentFishProviderDataInfo>().locationType;
		base.OnCreation(entity);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		if (ppActiveBoatUId > -1)
		{
			activeBoat = Game.instance.GetEntityByUId<Entity>(ppActiveBoatUId);
			if (activeBoat != null)
			{
				activeBoat.onDestroyed += ActiveBoatOnonDestroyed;
			}
		}
		if (ppExpectedBoatUId > -1)
		{
			expectedBoat = Game.instance.GetEntityByUId<Entity>(ppExpectedBoatUId);
			if (expectedBoat != null)
			{
				expectedBoat.onDestroyed += ExpectedBoatOnonDestroyed;
			}
		}
		if (ppQueuedBoatUIds != null)
		{
			foreach (int ppQueuedBoatUId in ppQueuedBoatUIds)
			{
				Entity entityByUId = Game.instance.GetEntityByUId<Entity>(ppQueuedBoatUId);
				if (entityByUId != null)
				{
					zzz_queuedBoats.Enqueue(entityByUId);
				}
			}
			// Each legacy queued boat is placed at its nearest free location, which builds the
			// location list if it is still empty. The legacy queue is then cleared.
			foreach (Entity zzz_queuedBoat in this.zzz_queuedBoats)
			{
				AddBoatToAvailableQueueingLocation(zzz_queuedBoat as FishingBoat);
			}
			this.zzz_queuedBoats.Clear();
		}
		if (ppExpectedBoatUIds != null)
		{
			// Legacy expected boats are resolved into zzz_expectedBoats only; they are not made
			// the expected boat.
			int[] expectedBoatUIds = ppExpectedBoatUIds;
			for (int i = 0; i < expectedBoatUIds.Length; i++)
			{
				Entity entityByUId2 = Game.instance.GetEntityByUId<Entity>(expectedBoatUIds[i]);
				if (entityByUId2 != null)
				{
					zzz_expectedBoats.Add(entityByUId2);
				}
			}
		}
		// Each location resolves its own stored boat uid.
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			queueingLocation.OnPostDeserialise();
		}
	}

	private void ActiveBoatOnonDestroyed(Entity doomedBoat)
	{
		// Unsubscribes from the destroyed boat and frees the spot, so RecheckQueue can send the
		// next waiting boat.
		Debug.Log($"ActiveBoatOnonDestroyed - doomedBoat: {doomedBoat} - activeBoat: {(activeBoat)}");
		doomedBoat.onDestroyed -= ActiveBoatOnonDestroyed;
		activeBoat = null;
		RecheckQueue();
	}

	private void ExpectedBoatOnonDestroyed(Entity obj)
	{
		obj.onDestroyed -= ExpectedBoatOnonDestroyed;
		expectedBoat = null;
		RecheckQueue();
	}

	/// <summary>
	/// The spot is free only when there is no active boat, no expected boat, and no boat holding
	/// any queueing location.
	/// </summary>
	public bool IsFreeToFish()
	{
		return activeBoat == null && expectedBoat == null && !HasAnyQueueingBoats();
	}

	private bool HasAnyQueueingBoats()
	{
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			if (queueingLocation.boat != null)
			{
				return true;
			}
		}
		return false;
	}

	public WaterContentFishProviderQueueingLocation GetAvailableQueueingLocation(FloorIntVector2 fromCoord)
	{
		// Locations are built on first request. An offset is kept only if it has a top water layer
		// with a sea route from the spot for a boat of fishing-boat height, so there may be fewer
		// than eight, or none. A list that is already filled, including one loaded from saved
		// data, is not rebuilt.
		if (queueingLocations.Count == 0)
		{
			FloorTileLayer mainBaseLayer = entity.occupierData.mainBaseLayer;
			List<FloorTileLayer> layerList = ReusableData.GetLayerList();
			ccBoatHeight = CustomEnumExt.ToInfo(BoatID.Fishing_Boat).height;
			foreach (FloorIntVector2 queueingLocationOffset in queueingLocationOffsets)
			{
				FloorIntVector2 floorIntVector = mainBaseLayer.coord + queueingLocationOffset;
				FloorTileLayer topWaterLayer = Game.instance.floorData.GetTopWaterLayer(floorIntVector);
				if (topWaterLayer != null)
				{
					FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(mainBaseLayer, topWaterLayer, FloorIntVector2.NORTH, ccBoatHeight, null, layerList);
					// A route counts as found when layerList comes back non-empty.
					if (layerList.Count > 0)
					{
						queueingLocations.Add(new WaterContentFishProviderQueueingLocation
						{
							coord = floorIntVector
						});
					}
				}
			}
			ReusableData.Release(layerList);
		}
		tempQueuingLocations.Clear();
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			if (queueingLocation.boat == null)
			{
				tempQueuingLocations.Add(queueingLocation);
			}
		}
		// Free locations are sorted by approximate distance from fromCoord and the closest is
		// returned. The result is null when every location is taken or none exist.
		tempQueuingLocations.Sort((WaterContentFishProviderQueueingLocation loc1, WaterContentFishProviderQueueingLocation loc2) => FloorIntVector2.VeryCheapDistance(fromCoord, loc1.coord).CompareTo(FloorIntVector2.VeryCheapDistance(fromCoord, loc2.coord)));
		if (tempQueuingLocations.Count == 0)
		{
			return null;
		}
		return tempQueuingLocations[0];
	}

	public int GetQueueingIndex(FishingBoat fishingBoat)
	{
		tempQueuingLocations.Clear();
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			if (queueingLocation.boat != null)
			{
				tempQueuingLocations.Add(queueingLocation);
			}
		}
		// Occupied locations are ordered by the tick their boat arrived, and a boat's position is
		// its 1-based rank. For example, boats arriving at ticks 90 and 120 get 1 and 2. A return
		// of 0 means the boat holds no location. A boat still travelling is ordered by the tick
		// left from that location's previous use, or 0 if none.
		tempQueuingLocations.Sort((WaterContentFishProviderQueueingLocation loc1, WaterContentFishProviderQueueingLocation loc2) => loc1.startedQueueingTick.CompareTo(loc2.startedQueueingTick));
		if (tempQueuingLocations.Count > 0)
		{
			for (int i = 0; i < tempQueuingLocations.Count; i++)
			{
				if (tempQueuingLocations[i].boat == fishingBoat)
				{
					return i + 1;
				}
			}
		}
		return 0;
	}

	public WaterContentFishProviderQueueingLocation AddBoatToAvailableQueueingLocation(FishingBoat boat)
	{
		// Returns null when no free location exists.
		WaterContentFishProviderQueueingLocation availableQueueingLocation = GetAvailableQueueingLocation(boat.boatLocomotorData.currentLayer.coord);
		if (availableQueueingLocation == null)
		{
			return null;
		}
		availableQueueingLocation.boat = boat;
		// Subscribed so that a boat destroyed while it holds a location frees that location.
		boat.onDestroyed += QueueingLocationBoatOnonDestroyed;
		return availableQueueingLocation;
	}

	private void QueueingLocationBoatOnonDestroyed(Entity boat)
	{
		// Clears every location held by the destroyed boat. It neither unsubscribes nor calls
		// RecheckQueue.
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			if (queueingLocation.boat == boat)
			{
				queueingLocation.boat = null;
			}
		}
	}

	public void OnBoatArrivedToQueue(FishingBoat boat)
	{
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			if (queueingLocation.boat == boat)
			{
				// Stamps the arrival tick that orders the queue, on the first location found
				// holding this boat only.
				queueingLocation.startedQueueingTick = Game.instance.gameTick;
				break;
			}
		}
		RecheckQueue();
	}

	public void OnBoatLeftQueue(Boat boat)
	{
		// Frees any location holding the boat; the queue is not rechecked here.
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			if (queueingLocation.boat == boat)
			{
				queueingLocation.boat = null;
			}
		}
	}

	public void OnBoatGoToSpot(FishingBoat boat)
	{
		// Reached from RecheckQueue once the spot is clear, or called directly. It sets the
		// expected boat, orders the boat to fish and raises WaterContentActiveFishingChanged.
		expectedBoat = boat;
		boat.onDestroyed += ExpectedBoatOnonDestroyed;
		boat.HeadToFish();
		entity.AddEvent(EntityEvent.Type.WaterContentActiveFishingChanged);
	}

	public void OnBoatDock(FishingBoat boat)
	{
		// Promotes the arriving boat from expected to active, moving its destroy subscription from
		// the expected handler to the active handler.
		if (expectedBoat != null)
		{
			expectedBoat.onDestroyed -= ExpectedBoatOnonDestroyed;
		}
		expectedBoat = null;
		activeBoat = boat;
		activeBoat.onDestroyed += ActiveBoatOnonDestroyed;
		entity.AddEvent(EntityEvent.Type.WaterContentActiveFishingChanged);
	}

	public void OnBoatUndock(FishingBoat boat)
	{
		// Clears the active boat so the next queued boat, if any, can head to the spot.
		if (activeBoat != null)
		{
			activeBoat.onDestroyed -= ActiveBoatOnonDestroyed;
		}
		activeBoat = null;
		entity.AddEvent(EntityEvent.Type.WaterContentActiveFishingChanged);
		RecheckQueue();
	}

	private void RecheckQueue()
	{
		// Nothing moves while a boat is fishing or on its way.
		if (activeBoat != null || expectedBoat != null)
		{
			return;
		}
		tempQueuingLocations.Clear();
		foreach (WaterContentFishProviderQueueingLocation queueingLocation in queueingLocations)
		{
			if (queueingLocation.boat != null)
			{
				tempQueuingLocations.Add(queueingLocation);
			}
		}
		// The earliest arrival goes next. For example, with boats queued at ticks 120 and 90, the
		// one from tick 90 is sent. Its location is freed, and its queue handler is replaced by
		// the expected-boat handler inside OnBoatGoToSpot.
		tempQueuingLocations.Sort((WaterContentFishProviderQueueingLocation loc1, WaterContentFishProviderQueueingLocation loc2) => loc1.startedQueueingTick.CompareTo(loc2.startedQueueingTick));
		if (tempQueuingLocations.Count > 0)
		{
			FishingBoat boat = tempQueuingLocations[0].boat;
			boat.onDestroyed -= QueueingLocationBoatOnonDestroyed;
			tempQueuingLocations[0].boat = null;
			OnBoatGoToSpot(boat);
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(locationType, buffer, offset);
		offset = DataEncoder.EncodeEntity(activeBoat, buffer, offset);
		// The legacy queue and expected lists are still written, so the read order matches
		// Deserialise for every version.
		offset = DataEncoder.EncodeEntities(zzz_queuedBoats, buffer, offset);
		offset = DataEncoder.EncodeEntities(zzz_expectedBoats, buffer, offset);
		offset = DataEncoder.EncodeEntity(expectedBoat, buffer, offset);
		offset = DataEncoder.EncodeList(queueingLocations, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out locationType, buffer, offset);
		offset = DataEncoder.DecodeEntity(out ppActiveBoatUId, buffer, offset);
		offset = DataEncoder.DecodeEntities(out ppQueuedBoatUIds, buffer, offset);
		offset = DataEncoder.DecodeEntities(out ppExpectedBoatUIds, buffer, offset);
		// Bundles before version 1449 have no expected boat and no queueing locations. Their
		// waiting boats come from the legacy queue list and are placed in OnPostDeserialise.
		if (Game.instance.currentBundleVersion >= 1449)
		{
			offset = DataEncoder.DecodeEntity(out ppExpectedBoatUId, buffer, offset);
			offset = DataEncoder.DecodeList(out queueingLocations, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
