/*
 * Carries a request to build a road of one route type through an ordered list of tile layers.
 * Prepare adds prepared route links keyed by preparedCommandUId and refreshes the layers and their
 * neighbours. For the local player it also shows temporary flags at the road's two ends where none
 * exist. Unprepare removes the links, then hides and drops those temporary flags, and Process
 * resolves the refs and hands them to Game.CreateRoad.
 */
using System.Collections.Generic;

public class CreateRoadUserCommand : UserCommand {

	List<FloorTileLayerRef> layerRefs;

	LandRouteID routeTypeId;

	public override byte byteTypeId { get { return (byte)UserCommandType.CREATE_ROAD; } set { } }

	public CreateRoadUserCommand() { }

	/// <summary>
	/// When layerRefs is passed it is used as is, and layers is not read.
	/// </summary>
	public CreateRoadUserCommand(LandRouteID routeTypeId, List<FloorTileLayer> layers, List<FloorTileLayerRef> layerRefs = null) {

		this.routeTypeId = routeTypeId;
		if(layerRefs == null) {
			layerRefs = new List<FloorTileLayerRef>();
			for (int i = 0, count = layers.Count; i < count; i++) {
				FloorTileLayerRef layerRef = layers[i].GetRef();
				layerRefs.Add(layerRef);
			}
		}
		this.layerRefs = layerRefs;
	}

	public override void Prepare() {
		base.Prepare();

		List<FloorTileLayer> buffLayerList = ReusableData.GetLayerList();

		List<FloorTileLayer> layersToRefresh = ReusableData.GetLayerList();
		HashSet<FloorTileLayer> layersToRefreshHash = ReusableData.GetLayerHash();

		for (int i = 0, count = layerRefs.Count; i < count; i++) {
			FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(layerRefs[i]);
			if (layer != null) {

				if (i > 0) {
					// Each link points at a neighbouring ref by coordinate difference. For refs
					// (3,3), (3,4), the first layer gets (0,1) and the last gets (0,-1).
					layer.AddAdditionPreparedLandRoute(routeTypeId, layerRefs[i - 1].coord - layer.coord, preparedCommandUId);
				}
				if (i < count - 1) {
					layer.AddAdditionPreparedLandRoute(routeTypeId, layerRefs[i + 1].coord - layer.coord, preparedCommandUId);
				}

				// The hash makes sure each layer and each shared neighbour is refreshed only once.
				if (layersToRefreshHash.Add(layer)) {
					layersToRefresh.Add(layer);
				}

				buffLayerList.Clear();
				layer.GetNeighbours(buffLayerList);

				int j = buffLayerList.Count;
				while (j-- > 0) {
					if (layersToRefreshHash.Add(buffLayerList[j])) {
						layersToRefresh.Add(buffLayerList[j]);
					}
				}

				// Temporary flags are made only on the issuing player's own machine, at index 0
				// and at the last index. A one-layer road takes only the first branch, so it gets
				// one flag.
				if (this.GetPlayer().IsMe()) {
					if (i == 0) {
						if (layer.flag == null) {
							Flag flag = Entity.GenerateObject<Flag>((byte)EntityInfo.Type.FLAG);
							// Flag ids count down from preparedEntityUIdOffset, while the building
							// command counts up; each flag uses one counter value.
							flag.OnTempCreation(preparedEntityUIdOffset - preparedEntityUIdCounter++);
							// The entity list for this command is created on first use and shared
							// by both end flags, so Unprepare finds them all under one key.
							if (!Game.instance.preparedCommandUIdPreparedEntityDict.TryGetValue(preparedCommandUId, out List<Entity> entities)) {
								entities = Game.instance.preparedCommandUIdPreparedEntityDict[preparedCommandUId] = new List<Entity>();
							}
							entities.Add(flag);

							flag.tempOccupierData.mainBaseLayer = layer;
							flag.CreateRender();
						}
					} else if (i == count - 1) {
						if (layer.flag == null) {
							Flag flag = Entity.GenerateObject<Flag>((byte)EntityInfo.Type.FLAG);
							flag.OnTempCreation(preparedEntityUIdOffset - preparedEntityUIdCounter++);
							if (!Game.instance.preparedCommandUIdPreparedEntityDict.TryGetValue(preparedCommandUId, out List<Entity> entities)) {
								entities = Game.instance.preparedCommandUIdPreparedEntityDict[preparedCommandUId] = new List<Entity>();
							}
							entities.Add(flag);

							flag.tempOccupierData.mainBaseLayer = layer;
							flag.CreateRender();
						}
					}
				}
			}
		}


		// The refresh runs after all links are added, so each layer sees the whole prepared road.
		foreach (FloorTileLayer layer in layersToRefresh) {
			layer.RefreshLandRoute();
		}

		ReusableData.Release(buffLayerList);

		ReusableData.Release(layersToRefresh);
		ReusableData.Release(layersToRefreshHash);
	}

	public override void Unprepare() {
		base.Unprepare();

		for (int i = 0, count = layerRefs.Count; i < count; i++) {
			FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(layerRefs[i]);
			if (layer != null) {
				layer.RemoveAdditionPreparedLandRoute(preparedCommandUId);
				layer.RefreshLandRoute();
			}
		}

		// Every temporary entity stored under this command is hidden, then the entry is removed.
		if (Game.instance.preparedCommandUIdPreparedEntityDict.TryGetValue(preparedCommandUId, out List<Entity> entities)) {
			foreach (Entity temporaryEntity in entities) {
				GameRender.instance.QueueEntityRenderHide(temporaryEntity);
			}
			Game.instance.preparedCommandUIdPreparedEntityDict.Remove(preparedCommandUId);
		}
	}

	public override bool Process() {

		List<FloorTileLayer> layers = ReusableData.GetLayerList();
		for (int i = 0, count = layerRefs.Count; i < count; i++) {
			FloorTileLayerRef layerRef = layerRefs[i];
			FloorTileLayer layer = layerRef.GetLayer();

			// Unresolved refs go in as null; CreateRoad gets the list unchanged.
			layers.Add(layer);
		}

		Player player = Game.instance.playerManager.GetPlayerByGameId(playerId);

		bool created = Game.instance.CreateRoad(routeTypeId, layers, player);

		// Tutorial objectives are rechecked only for the local player.
		if (player.IsMe()) {
			player.tutorialManager.CheckCurrentObjectives();
		}

		ReusableData.Release(layers);

		return created;
	}

	public override FloorTileLayer GetFocusLayer() {
		return layerRefs[0].GetLayer();
	}

	public override string ToString() {
		return ReusableData.FormatString("{0} - routeTypeId: {1} at {2}",
			base.ToString(),
			routeTypeId,
			this.layerRefs.PrintInlineList());
	}
	
	//######################//
	/// BUFFER SERIALISATION //
	//######################//

	public override int Serialise(byte[] buffer, int offset) {

		// The route type is written before the list, and Deserialise reads them in the same order.
		offset = DataEncoder.Encode(this.routeTypeId, buffer, offset);
		offset = DataEncoder.EncodeList(layerRefs, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
		
		offset = DataEncoder.Decode(out this.routeTypeId, buffer, offset);
		offset = DataEncoder.DecodeList(out layerRefs, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
