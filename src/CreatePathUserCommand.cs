/*
 * Carries a request to build a path of one route type through an ordered list of tile layers.
 * Prepare gives each layer a prepared route link toward its previous and next layer, keyed by
 * preparedCommandUId, and refreshes those layers and their neighbours so the preview shows.
 * Unprepare removes the links by the same key. Process resolves the refs and hands the list to
 * Game.CreatePath.
 */
using System.Collections.Generic;

public class CreatePathUserCommand : UserCommand {

	List<FloorTileLayerRef> layerRefs;

	LandRouteID routeTypeId;

	public override byte byteTypeId { get { return (byte)UserCommandType.CREATE_PATH; } set { } }

	public CreatePathUserCommand() { }

	/// <summary>
	/// When layerRefs is passed it is used as is, and layers is not read.
	/// </summary>
	public CreatePathUserCommand(LandRouteID routeTypeId, List<FloorTileLayer> layers, List<FloorTileLayerRef> layerRefs = null) {

		this.routeTypeId = routeTypeId;
		if (layerRefs == null) {
			layerRefs = new List<FloorTileLayerRef>();
			for (int i = 0, count = layers.Count; i < count; i++) {
				layerRefs.Add(layers[i].GetRef());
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
				
				if(i > 0) {
					// Directions are coordinate differences between neighbouring refs. Refs at
					// (0,0), (1,0), (2,0) give the middle layer (-1,0) and (1,0); each end layer
					// gets one link.
					layer.AddAdditionPreparedLandRoute(routeTypeId, layerRefs[i - 1].coord - layer.coord, preparedCommandUId);
				}
				if(i < count - 1) {
					layer.AddAdditionPreparedLandRoute(routeTypeId, layerRefs[i + 1].coord - layer.coord, preparedCommandUId);
				}

				// The hash makes sure each layer is refreshed only once, including neighbours
				// shared by several path layers.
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
			}
		}


		foreach (FloorTileLayer layer in layersToRefresh) {
			layer.RefreshLandRoute();
		}

		// All three pooled collections go back to ReusableData once the refresh is done.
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
	}

	public override bool Process() {

		List<FloorTileLayer> layers = ReusableData.GetLayerList();
		for (int i = 0, count = layerRefs.Count; i < count; i++) {
			// Unresolved refs are added as null; CreatePath receives the list unchanged.
			layers.Add(Game.instance.floorData.GetFloorTileLayerByRef(layerRefs[i]));
		}

		Player player = Game.instance.playerManager.GetPlayerByGameId(playerId);

		bool created = Game.instance.CreatePath(routeTypeId, layers, player);

		// Tutorial objectives are rechecked only for the local player.
		if (player.IsMe()) {
			player.tutorialManager.CheckCurrentObjectives();
		}

		ReusableData.Release(layers);

		return created;
	}


	public override FloorTileLayer GetFocusLayer() {
		// The focus is the first layer of the path.
		return layerRefs[0].GetLayer();
	}

	public override string ToString() {
		return ReusableData.FormatString("{0} - layerRefs: {1}, routeTypeId: {2}",
			base.ToString(),
			this.layerRefs.PrintInlineList(),
			routeTypeId);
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
		offset = DataEncoder.DecodeList(out this.layerRefs, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
