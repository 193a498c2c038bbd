/*
 * Models one map cell as a stack of typed layers kept in height order, together with territory
 * ownership won by building power and each player's fog of war. Every new layer gets an id from
 * CreateLayer and is then sorted into place so that the above and below links are rebuilt, and the
 * renderer is told which layers are dirty. UpdateOwnerPower and RemoveOwner edit the per-building
 * power map, and RefreshOwnerPower turns it into an owner. When the owner changes, that method
 * tears down rival structures and routes and notifies players and neighbouring tiles. Serialise
 * and Deserialise write and read the same field order. Deserialise keeps players and buildings
 * only as ids, so OnPostDeserialise must run once players and entities exist, to resolve them into
 * references.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class FloorTile : ISerialisable {
    public FloorIntVector2 coord = new FloorIntVector2(0, 0);
    public float latitude;

    public List<FloorTileLayer> layers = new List<FloorTileLayer>();
    /// <summary>
    /// Cached copy of layers.Count that most loops use as their bound; it is reassigned after every
    /// add or remove, and must stay that way or those loops will skip layers or run past the end.
    /// </summary>
    int layerCount = 0;
    /// <summary>
    /// Id for the next layer CreateLayer makes; Deserialise sets it to the highest decoded id plus
    /// one (ids 0, 1, 4 give 5), so new layers never reuse a saved id.
    /// </summary>
    int nextLayerId = 0;

    /// <summary>
    /// Each building claiming this tile mapped to its power; null until the first claim, and the
    /// strongest entry decides the owner.
    /// </summary>
    public Dictionary<Building, float> ownerPowerBuildingDict;

    /// <summary>
    /// Owner's game id as read from the buffer; 254 is the value Serialise writes when there is no
    /// owner, and OnPostDeserialise skips the lookup for it.
    /// </summary>
    byte ppOwnerId = 254;
    /// <summary>
    /// Building uids with their power as decoded, converted into ownerPowerBuildingDict by
    /// OnPostDeserialise.
    /// </summary>
    public Dictionary<int, float> ppOwnerUIdPowerBuildingDict;


    public Dictionary<Player, FogOfWar> fogOfWarDict = new Dictionary<Player, FogOfWar>();
    /// <summary>
    /// Fog state keyed by player game id as decoded; OnPostDeserialise copies it into fogOfWarDict
    /// keyed by Player.
    /// </summary>
    public Dictionary<byte, FogOfWar> ppFogOfWarGameIdDict = new Dictionary<byte, FogOfWar>();

    public Player owner;

    public int landMassId;

    //Editor
    public bool isDebug;

    // Migration
    bool zzz_hasHiddenFogOfWarNeighbour = false;

    /// <summary>
    /// Member order matters: UpdateFogOfWar compares values with &lt;=, so VISIBLE ranks above
    /// HIDDEN and a recorded state can only rise.
    /// </summary>
    public enum FogOfWar {
        HIDDEN,
        VISIBLE,
    }

    public FloorTile() { }

    public FloorTile(FloorIntVector2 coord) {
        this.coord = coord;
    }

    /// <summary>
    /// Runs when the garbage collector finalises the tile, so the coordinate leaves the debug set
    /// at no fixed time.
    /// </summary>
    ~FloorTile() {
        Game.debugCoordsHash.Remove(coord);
    }

    /// <summary>
    /// Creates the sea layer before the land layer, so the sea gets the lower id; neither is sorted
    /// or linked until PostGeneration runs.
    /// </summary>
    public void OnGameGeneration() {
        InitSeaLayer();

        InitLandLayer();
    }

    /// <summary>
    /// Same as OnGameGeneration, but first marks the tile as owned by the map editor player.
    /// </summary>
    public void OnGeneration() {
        owner = Player.mapEditor;

        InitSeaLayer();
        InitLandLayer();
    }

    public void PostGeneration() {

        // Sorting first gives each layer its above and below links before InitTerrain runs.
        SortLayers();
        for (int i = 0; i < layerCount; i++) {
            layers[i].InitTerrain();
        }
    }

    public void OnPostGeneration() {
        for (int i = 0; i < layerCount; i++) {
            GameRender.instance.floorRender.SetPreGameDirtyTileLayer(layers[i]);
        }
    }

    /// <summary>
    /// Init1 runs on every layer before the sort, and Init2 runs only after SortLayers has linked
    /// each layer to its neighbours.
    /// </summary>
    public void PostCreateTerrain() {
        for (int i = 0; i < layerCount; i++) {
            layers[i].Init1();
        }

        SortLayers();

        for (int i = 0; i < layerCount; i++) {
            layers[i].Init2();
        }
    }

    /// <summary>
    /// Resolves the ids stored by Deserialise into live references: the owner by game id, the power
    /// map by building uid, and the fog map by player game id. The layers are then marked dirty for
    /// the renderer when the tile has an owner or any fog entry, and finally each layer runs its
    /// own post-load step.
    /// </summary>
    public void OnPostDeserialise() {
        if (ppOwnerId != 254) {
            owner = Game.instance.playerManager.GetPlayerByGameId(ppOwnerId);
        }

        if (ppOwnerUIdPowerBuildingDict != null) {
            ownerPowerBuildingDict = new Dictionary<Building, float>();
            foreach (var kvp in ppOwnerUIdPowerBuildingDict) {
                Building buildingRef = Game.instance.GetEntityByUId<Building>(kvp.Key);
                // A uid with no matching entity is logged and left out, so the rebuilt power map
                // can be smaller than the decoded one.
                if (buildingRef != null) {
                    ownerPowerBuildingDict[buildingRef] = kvp.Value;
                } else {
                    Debug.Log("OH NO - floortile:" + this.coord + ", building uid:" + kvp.Key);
                }
            }
        }

        foreach (KeyValuePair<byte, FogOfWar> kvp in ppFogOfWarGameIdDict) {
            fogOfWarDict[Game.instance.playerManager.GetPlayerByGameId(kvp.Key)] = kvp.Value;
        }

        int i = layerCount;
        if (owner != null || fogOfWarDict.Count > 0) {
            while (i-- > 0) {
                GameRender.instance.floorRender.SetPreGameDirtyTileLayer(layers[i]);
            }
        }

        i = layerCount;
        while (i-- > 0) {
            layers[i].OnPostDeserialise();
        }
    }

    /// <summary>
    /// Only builds the layer and uses up an id; callers must add it to layers and update layerCount
    /// themselves.
    /// </summary>
    FloorTileLayer CreateLayer(FloorTileLayer.Type type) {
        FloorTileLayer newLayer = new FloorTileLayer(this, nextLayerId, type);
        nextLayerId++;

        return newLayer;
    }


    void InitLandLayer() {
        landLayer = CreateLayer(FloorTileLayer.Type.LAND);
        // Land gets three separate arrays, so its upper, render and original heights can later
        // change independently.
        landLayer.upperHeightData = new int[] { FloorData.defaultLevel, FloorData.defaultLevel, FloorData.defaultLevel, FloorData.defaultLevel };
        landLayer.renderUpperHeightData = new int[] { FloorData.defaultLevel, FloorData.defaultLevel, FloorData.defaultLevel, FloorData.defaultLevel };
        landLayer.origHeightData = new int[] { FloorData.defaultLevel, FloorData.defaultLevel, FloorData.defaultLevel, FloorData.defaultLevel };

        layers.Add(landLayer);
        layerCount = layers.Count;
    }

    void InitSeaLayer() {
        seaLayer = CreateLayer(FloorTileLayer.Type.WATER);
        // A single array is assigned to all three height fields here, so a write through any one
        // of them shows in the others.
        seaLayer.upperHeightData = seaLayer.renderUpperHeightData = seaLayer.origHeightData = new int[] { FloorData.seaLevel, FloorData.seaLevel, FloorData.seaLevel, FloorData.seaLevel }; ;

        layers.Add(seaLayer);
        layerCount = layers.Count;
    }

    /// <summary>
    /// Update/Add the building's power.
    /// </summary>
    /// <param name="building"></param>
    /// <param name="power"></param>
    /// <returns>True if the player is the current owner.</returns>
    public bool UpdateOwnerPower(Building building, float power) {
        // The map is created lazily on the first claim.
        if (ownerPowerBuildingDict == null) ownerPowerBuildingDict = new Dictionary<Building, float>();
        ownerPowerBuildingDict[building] = power;
        RefreshOwnerPower();

        // Compares the building's player with the owner after the refresh. With powers A(p1)=5 and
        // B(p2)=3, calling for B with 7 makes p2 the owner and returns true.
        return owner == building.ownerData.owner;
    }

    public void RemoveOwner(Building building) {
        if (ownerPowerBuildingDict != null && ownerPowerBuildingDict.ContainsKey(building)) {
            ownerPowerBuildingDict.Remove(building);
            RefreshOwnerPower();
        }
    }

    /// <summary>
    /// False when nothing has ever claimed the tile, and true with zero or one claimant. Otherwise
    /// it counts claimants owned by the building's player, itself included: A(p1), B(p1), C(p2)
    /// checked for A gives 2, so false.
    /// </summary>
    public bool IsOnlyOwner(Building building) {
        if (ownerPowerBuildingDict == null) return false;
        if (ownerPowerBuildingDict.Count <= 1) return true;

        Player player = building.ownerData.owner;
        int matchedPlayerCount = 0;
        foreach (KeyValuePair<Building, float> ownerPower in ownerPowerBuildingDict) {
            if (ownerPower.Key.ownerData.owner == player) matchedPlayerCount++;
        }

        return matchedPlayerCount <= 1;
    }

    /// <summary>
    /// Returns the strongest claimant. Ties keep whichever entry the dictionary enumerates first,
    /// unlike the uid tie-break in RefreshOwnerPower. A power of -1 or less is never chosen, so
    /// such entries alone give null.
    /// </summary>
    public Building GetOwnerBuilding() {
        if (ownerPowerBuildingDict == null || ownerPowerBuildingDict.Count == 0) return null;

        Building highestOwnerPower = null;
        float highestPower = -1;
        foreach (KeyValuePair<Building, float> ownerPower in ownerPowerBuildingDict) {
            if (ownerPower.Value > highestPower) {
                highestPower = ownerPower.Value;
                highestOwnerPower = ownerPower.Key;
            }
        }

        return highestOwnerPower;
    }

    /// <summary>
    /// Pairs a building with its power so the claimants can be sorted together as one list.
    /// </summary>
    public struct OwnerPower {
        public Building building;
        public float power;

        public override string ToString() {
            return ReusableData.FormatString("OwnerPower[{0}]:{1}", power, building);
        }
    }

    /// <summary>
    /// Works in the shared static scratch collections in ReusableData, which are cleared first, so
    /// their contents are valid only until the next call.
    /// </summary>
    void RefreshOwnerPower() {
        ReusableData.tempOwnerPowerDict.Clear();
        ReusableData.tempPowerList.Clear();

        if (ownerPowerBuildingDict == null) ownerPowerBuildingDict = new Dictionary<Building, float>();
        foreach (KeyValuePair<Building, float> ownerPower in ownerPowerBuildingDict) {
            OwnerPower newOwnerPower = new OwnerPower();
            newOwnerPower.building = ownerPower.Key;
            newOwnerPower.power = ownerPower.Value;

            ReusableData.tempPowerList.Add(newOwnerPower);
        }

        // Sorts by power, highest first, and breaks ties by ascending uid: powers 5 (uid 9), 5
        // (uid 3) and 2 sort as uid 3, uid 9, then the power-2 building.
        ReusableData.tempPowerList.Sort((OwnerPower a, OwnerPower b) =>
        {
            if (a.power > b.power) return -1;
            if (a.power < b.power) return 1;

            return a.building.uid.CompareTo(b.building.uid);
        });

        // Every claimant, not only the winner, gets ForceAddOwnership for this coordinate, in
        // sorted order.
        foreach (OwnerPower powerBuilding in ReusableData.tempPowerList) {
            powerBuilding.building.ForceAddOwnership(this.coord);
        }

        Player prevOwner = owner;
        if (ReusableData.tempPowerList.Count > 0) {
            Building powerBuilding = ReusableData.tempPowerList[0].building;
            owner = powerBuilding.ownerData.owner;

            // A winner owned by Player.noone leaves the tile with no owner.
            if (owner == Player.noone) owner = null;
        } else {
            owner = null;
        }

        // All of the work below happens only when the owner actually changed.
        if (prevOwner != owner) {
            if (prevOwner != null) {
                List<Building> affectedBuildings = ReusableData.GetBuildingList();
                List<RoadBridge> affectedRoadBridgess = ReusableData.GetRoadBridgeList();

                // Transport users on the old owner's path through this tile are gathered before
                // OnOwnerChanged clears the tile's land routes, and they are reconnected after it.
                FloorTileLayer landLayer = GetLandLayer();
                if (landLayer.landRouteTypeId.IsPath()) {
                    FloorTileLayerPathfinder.CalculateEntitiesOnPathFromLayer(prevOwner, landLayer, 15, ref affectedBuildings, ref affectedRoadBridgess);
                }

                OnOwnerChanged(prevOwner, owner);
                prevOwner.OnLoseTerritoryTile(this);

                foreach (Building building in affectedBuildings) {
                    building.ReassignTransportConnections();
                }

                ReusableData.Release(affectedBuildings);
                ReusableData.Release(affectedRoadBridgess);
            }

            // The new owner is told after the old owner has lost the tile, and the tile is then
            // marked dirty, followed by its corner neighbours and the neighbours from
            // GetNeighbouringFloorTiles.
            if (owner != null) owner.OnGainTerritoryTile(this);
            SetDirtyLayers(FloorTileLayerRender.RefreshTypes.OWNER);

            foreach (FloorIntVector2 direction in FloorIntVector2.GetCornerDirections()) {
                FloorTile neighbourTile = Game.instance.floorData.GetFloorTile(coord + direction);
                if (neighbourTile != null) neighbourTile.SetDirtyLayers(FloorTileLayerRender.RefreshTypes.OWNER);
            }

            List<FloorTile> neighbours = Game.instance.floorData.GetNeighbouringFloorTiles(this);
            for (int i = neighbours.Count; i-- > 0;) {
                neighbours[i].SetDirtyLayers(FloorTileLayerRender.RefreshTypes.OWNER);
            }

            // Each other player whose fog entry here is not HIDDEN is told about the new owner.
            if (owner != null) {
                foreach (KeyValuePair<Player, FogOfWar> player in fogOfWarDict) {
                    if (player.Key != owner && player.Value != FogOfWar.HIDDEN) {
                        player.Key.OnRevealPlayer(owner);
                    }
                }
            }
        }
    }

    public void SetMapEditorOwner() {
        owner = Player.mapEditor;
    }

    /// <summary>
    /// For debugging purposes
    /// </summary>
    /// <returns></returns>
    public string PrintOwnerPower() {
        // Builds a header with the coordinate, then one line per claimant with its power; it reads
        // ownerPowerBuildingDict directly, so that map is expected to exist.
        string debugInfo = "OwnerPower[" + coord.ToString() + "]";

        foreach (KeyValuePair<Building, float> ownerPower in ownerPowerBuildingDict) {
            debugInfo += "\n" + ownerPower.Key + ":" + ownerPower.Value + ",";
        }

        return debugInfo;
    }

    /// <summary>
    /// Walks the layers from top to bottom. A layer whose occupier belongs to another player has
    /// that occupier destroyed when its ShouldDestroyedWhenNotOwned check allows it. Otherwise, if
    /// the layer has land routes, its roads are destroyed, any neighbouring building that uses this
    /// layer as an entrance and is not the new owner's is destroyed, and all routes on the layer
    /// are cleared. The onOwnerChanged event fires last.
    /// </summary>
    void OnOwnerChanged(Player prevOwner, Player newOwner) {
        int i = layerCount;

        while (i-- > 0) {
            FloorTileLayer layer = layers[i];

            // An occupier with no owner, or one already owned by newOwner, falls through to the
            // land-route branch.
            if (layer.occupier != null && layer.occupier.ownerData.owner != null && layer.occupier.ownerData.owner != newOwner) {
                if (layer.occupier.ShouldDestroyedWhenNotOwned()) {
                    layer.occupier.StartDestruction(newOwner);
                }

            } else if (layer.HasAnyLandRoutes()) {
                if (layer.landRouteTypeId.IsRoad()) {
                    // Walks the road list from the end while each road is destroyed.
                    for (int j = layer.roads.Count; j-- > 0;) {
                        LandRoute road = layer.roads[j];
                        Game.instance.DestroyLandRoute(road, true, false);
                    }
                }

                List<FloorTileLayer> neighbours = ReusableData.GetLayerList();
                layer.GetNeighbours(neighbours);
                foreach (FloorTileLayer neighbour in neighbours) {
                    Building building;
                    if (neighbour.HasOccupier(out building)) {
                        if (building.occupierData.IsEntranceLayer(layer) && building.ownerData.owner != newOwner) {
                            building.StartDestruction(newOwner);
                        }
                    }
                }
                // Hands the pooled neighbour list back only after the loop has finished with it.
                ReusableData.Release(neighbours);

                layer.ClearAllLandRoutes(false);
            }
        }

        if (onOwnerChanged != null) onOwnerChanged(this, newOwner);
    }

    public event System.Action<FloorTile, Player> onOwnerChanged;

    public void UpdateScenarioFogOfWar() {
        SetDirtyLayers(FloorTileLayerRender.RefreshTypes.FOG_OF_WAR);
    }

    /// <summary>
    /// Writes 1 (visible) or 0 (hidden) into the first four entries of idList, one per direction
    /// from GetDirections, so idList needs at least four slots. In a team, a neighbour counts as
    /// visible if any teammate has it VISIBLE. Without a team, an existing entry that is not HIDDEN
    /// counts as visible. A missing tile or entry gives 0.
    /// </summary>
    public void GetNeighbourFogOfWars(ref int[] idList) {
        List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
        for (int i = 0; i < 4; i++) {
            FloorTile neighbourTile = Game.instance.floorData.GetFloorTile(this.coord.x + directions[i].x, this.coord.y + directions[i].y);
            idList[i] = 0;

            if (Player.me.team != null) {
                bool foundNotHidden = false;
                foreach (Player player in Player.me.team.players) {
                    if (neighbourTile != null && neighbourTile.fogOfWarDict.TryGetValue(player, out FogOfWar fogOfWar) && fogOfWar == FogOfWar.VISIBLE) {
                        foundNotHidden = true;
                        break;
                    }
                }

                idList[i] = foundNotHidden ? 1 : 0;

            } else {
                if (neighbourTile != null && neighbourTile.fogOfWarDict.TryGetValue(Player.me, out FogOfWar fogOfWar)) {
                    idList[i] = fogOfWar == FogOfWar.HIDDEN ? 0 : 1;
                }
            }
        }
    }

    /// <summary>
    /// Raises the fog state and never lowers it. A first entry is stored with a previous value of
    /// HIDDEN. A value not above the current one returns false, unless isSubTrigger is set, in
    /// which case the current value is kept and the refresh still runs. With VISIBLE recorded, a
    /// call with HIDDEN returns false and leaves the tile visible.
    /// </summary>
    public bool UpdateFogOfWar(Player player, FogOfWar newFogOfWar, bool isSubTrigger = false) {
        FogOfWar prevFogOfWar;
        if (!fogOfWarDict.ContainsKey(player)) {
            prevFogOfWar = FogOfWar.HIDDEN;
            fogOfWarDict[player] = newFogOfWar;

        } else if (newFogOfWar <= fogOfWarDict[player]) {
            if (!isSubTrigger) return false;
            prevFogOfWar = fogOfWarDict[player];
            newFogOfWar = prevFogOfWar;

        } else {
            prevFogOfWar = fogOfWarDict[player];
        }

        Building building;
        // A top-level call on a tile whose land layer holds a building passes the value on to the
        // tiles of that building's additional base layers. It marks those calls as sub-triggers,
        // so the chain stops after one step.
        if (!isSubTrigger && landLayer.HasOccupier(out building)) {
            foreach (FloorTileLayer secondaryLayer in building.occupierData.additionalBaseLayers) {
                secondaryLayer.parentTile.UpdateFogOfWar(player, newFogOfWar, true);
            }
        }

        fogOfWarDict[player] = newFogOfWar;
        // The flag is true only when the tile has just turned non-hidden for this player.
        player.OnRegisterNewFogOfWar(this, newFogOfWar != FogOfWar.HIDDEN && newFogOfWar != prevFogOfWar);

        SetDirtyLayers(FloorTileLayerRender.RefreshTypes.FOG_OF_WAR);

        // Update Neighbour FogOfWar
        foreach (FloorIntVector2 dir in FloorIntVector2.allDirections) {
            // A neighbour is marked dirty only if its own value for this player differs from this
            // tile's previous value. A missing entry reads as the default, HIDDEN.
            FloorIntVector2 nCoords = coord + dir;
            FloorTile neighbourTile = Game.instance.floorData.GetFloorTile(nCoords.x, nCoords.y);
            if (neighbourTile != null) {
                neighbourTile.fogOfWarDict.TryGetValue(player, out FogOfWar prevNeighbourFogOfWar);
                if (prevNeighbourFogOfWar != prevFogOfWar) {
                    neighbourTile.SetDirtyLayers(FloorTileLayerRender.RefreshTypes.FOG_OF_WAR);
                }
            }
        }

        return true;
    }

    public void SetDirtyLayers(FloorTileLayerRender.RefreshTypes refreshTypes) {
        int i = layerCount;
        while (i-- > 0) {
            layers[i].OnChanged(refreshTypes, false);
        }
    }

    /// <summary>
    /// In a team, the tile is VISIBLE if any teammate has it VISIBLE. Otherwise the player's own
    /// entry is used, and a missing entry means HIDDEN.
    /// </summary>
    public FogOfWar GetFogOfWar(Player player) {
        if (player.team != null) {
            bool foundVisible = false;
            foreach (Player _p in player.team.players) {
                if (fogOfWarDict.TryGetValue(_p, out FogOfWar _fog) && _fog == FogOfWar.VISIBLE) {
                    foundVisible = true;
                    break;
                }
            }

            if (!foundVisible) return FogOfWar.HIDDEN;
            return FogOfWar.VISIBLE;

        } else {
            if (!fogOfWarDict.TryGetValue(player, out FogOfWar fog)) return FogOfWar.HIDDEN;
            return fog;
        }
    }

    public FloorTileLayer InitWaterLayer(int height, FloorTileLayer belowLayer) {
        return InitWaterLayer(new int[] { height, height, height, height }, belowLayer);
    }

    /// <summary>
    /// Appends the layer without sorting it or notifying the renderer, so its links stay unset
    /// until SortLayers runs. The upper, lower and render heights share the one heightData array.
    /// </summary>
    public FloorTileLayer InitWaterLayer(int[] heightData, FloorTileLayer belowLayer) {
        FloorTileLayer waterLayer = CreateLayer(FloorTileLayer.Type.WATER);
        waterLayer.upperHeightData = waterLayer.lowerHeightData = waterLayer.renderUpperHeightData = heightData;
        waterLayer.Init1();

        layers.Add(waterLayer);
        layerCount = layers.Count;
        return waterLayer;
    }

    /// <summary>
    /// Returns null without adding anything when a layer of this type that is not at sea level
    /// already exists.
    /// </summary>
    public FloorTileLayer AddNonSeaLayer(FloorTileLayer.Type type, int height, FloorTileLayer belowLayer) {
        if (GetTopNonSeaLayer(type) != null) return null;
        return AddLiquidLayer(type, height, belowLayer);
    }

    public FloorTileLayer AddLiquidLayer(FloorTileLayer.Type type, int height, FloorTileLayer belowLayer) {
        return AddLiquidLayer(type, new int[] { height, height, height, height }, belowLayer);
    }

    public FloorTileLayer AddLiquidLayer(FloorTileLayer.Type type, int[] heightData, FloorTileLayer belowLayer) {
        FloorTileLayer liquidLayer = CreateLayer(type);
        liquidLayer.upperHeightData = liquidLayer.renderUpperHeightData = heightData;
        // Copies the corners of belowLayer into a new array, so the liquid's bottom does not share
        // storage with that layer's top.
        liquidLayer.lowerHeightData = new int[] { belowLayer.upperHeightData[0], belowLayer.upperHeightData[1], belowLayer.upperHeightData[2], belowLayer.upperHeightData[3] };

        liquidLayer.terrainType1 = liquidLayer.terrainType2 = TerrainId.None;
        liquidLayer.Init1();

        OnAddNewLayer(liquidLayer);
        return liquidLayer;
    }

    /// <summary>
    /// Returns null if the tile already has ice or has no land layer. waterHeight is the top water
    /// layer's lowHeight plus 1. The top follows the land where the land is higher, the rendered
    /// top is flat at waterHeight, and the bottom sits 3 below it. With lowHeight 9 and land
    /// corners 8, 12, 10, 9, the top is 10, 12, 10, 10, the render height is all 10 and the bottom
    /// is all 7.
    /// </summary>
    public FloorTileLayer AddIceLayer() {
        if (HasLayer(FloorTileLayer.Type.ICE)) return null;

        FloorTileLayer landLayer = GetLandLayer();
        if (landLayer == null) return null;

        int waterHeight = GetTopWaterLayer().lowHeight + 1;
        int iceThickness = 3;

        FloorTileLayer iceLayer = CreateLayer(FloorTileLayer.Type.ICE);
        iceLayer.upperHeightData = new int[] { Mathf.Max(waterHeight, landLayer.upperHeightData[0]), Mathf.Max(waterHeight, landLayer.upperHeightData[1]), Mathf.Max(waterHeight, landLayer.upperHeightData[2]), Mathf.Max(waterHeight, landLayer.upperHeightData[3]) };
        iceLayer.renderUpperHeightData = new int[] { waterHeight, waterHeight, waterHeight, waterHeight };
        iceLayer.lowerHeightData = new int[] { waterHeight - iceThickness, waterHeight - iceThickness, waterHeight - iceThickness, waterHeight - iceThickness };

        iceLayer.Init1();
        iceLayer.SetTerrain(TerrainId.Ice, TerrainId.Ice, 0, 0);
        OnAddNewLayer(iceLayer);
        iceLayer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, false);

        Game.instance.CreateIce(IceID.DEFAULT, iceLayer);

        return iceLayer;
    }

    public FloorTileLayer AddTunnelLayer(TunnelSegmentID tunnelSegmentTypeID, int height, TerrainId terrainId) {
        FloorTileLayer tunnelLayer = CreateLayer(FloorTileLayer.Type.TUNNEL);
        // All four height fields share one flat array at the given height.
        tunnelLayer.upperHeightData = tunnelLayer.renderUpperHeightData = tunnelLayer.origHeightData = tunnelLayer.lowerHeightData = new int[] { height, height, height, height };
        tunnelLayer.SetTerrain(terrainId);

        tunnelLayer.Init1();
        OnAddNewLayer(tunnelLayer);
        tunnelLayer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, false);
        return tunnelLayer;
    }

    public FloorTileLayer AddBridgeLayer(BridgeID bridgeTypeId, FloorIntVector2 rotation, int tileIndex, int height, int depth) {
        FloorTileLayer bridgeLayer = CreateLayer(FloorTileLayer.Type.BRIDGE);

        // The corner offsets for this piece of the bridge are rotated and added to the height.
        // Rotated offsets 0, 1, 1, 0 at height 10 give corners 10, 11, 11, 10, and the bottom is
        // flat at height minus depth.
        int[] localHeightChange = FloorIntVector2.RotateCorners(bridgeTypeId.ToInfo().baseOffsets[tileIndex].heightChanges, rotation);
        bridgeLayer.upperHeightData = bridgeLayer.renderUpperHeightData = new int[] { height + localHeightChange[0], height + localHeightChange[1], height + localHeightChange[2], height + localHeightChange[3] };
        bridgeLayer.lowerHeightData = new int[] { height - depth, height - depth, height - depth, height - depth };

        bridgeLayer.Init1();
        OnAddNewLayer(bridgeLayer);
        bridgeLayer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, false);
        return bridgeLayer;
    }

    public FloorTileLayer AddRoadBridgeLayer(int height, int depth) {
        FloorTileLayer bridgeLayer = CreateLayer(FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION);
        // Upper, render and original heights share one flat array, and the bottom lies depth units
        // lower.
        bridgeLayer.upperHeightData = bridgeLayer.renderUpperHeightData = bridgeLayer.origHeightData = new int[] { height, height, height, height };
        bridgeLayer.lowerHeightData = new int[] { height - depth, height - depth, height - depth, height - depth };

        bridgeLayer.Init1();
        OnAddNewLayer(bridgeLayer);
        bridgeLayer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, false);
        return bridgeLayer;
    }

    public bool HasLayer(FloorTileLayer.Type type) {
        int i = layerCount;
        while (i-- > 0) {
            if (layers[i].type == type) return true;
        }

        return false;
    }

    /// <summary>
    /// Scans from the top, so the match returned is the highest layer of that type.
    /// </summary>
    public bool TryGetLayer(FloorTileLayer.Type type, out FloorTileLayer matchLayer) {
        matchLayer = null;
        int i = layerCount;

        while (i-- > 0) {
            if (layers[i].type == type) {
                matchLayer = layers[i];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Walks upward and returns the highest layer whose topHeight is at most height. With tops 5,
    /// 10 and 20 and a height of 12, it returns the layer with top 10. When even the lowest layer
    /// is higher, layers[0] is returned, so the tile needs at least one layer.
    /// </summary>
    public FloorTileLayer GetLayerBelow(int height) {
        FloorTileLayer result = layers[0];

        for (int i = 0; i < layerCount; i++) {
            FloorTileLayer curLayer = layers[i];
            if (curLayer.topHeight > height) {
                return result;
            }

            result = curLayer;
        }

        return result;
    }

    /// <summary>
    /// Same as GetLayerBelow, but water and marsh layers are skipped. layers[0] is still the
    /// fallback even when it is one of those.
    /// </summary>
    public FloorTileLayer GetSolidLayerBelow(int height) {
        FloorTileLayer result = layers[0];

        for (int i = 0; i < layerCount; i++) {
            FloorTileLayer curLayer = layers[i];
            if (curLayer.type != FloorTileLayer.Type.WATER && curLayer.type != FloorTileLayer.Type.MARSH) {
                if (curLayer.topHeight > height) {
                    return result;
                }

                result = curLayer;
            }
        }

        return result;
    }

    public FloorTileLayer AddPierLayer(int height, int[] customHeights) {
        FloorTileLayer belowLayer = GetLayerBelow(height);
        FloorTileLayer pierLayer = CreateLayer(FloorTileLayer.Type.PIER);
        // Without customHeights the pier is flat at height; otherwise each corner adds its offset
        // to height.
        pierLayer.upperHeightData = pierLayer.renderUpperHeightData = customHeights == null ? new int[] { height, height, height, height } : new int[] { height + customHeights[0], height + customHeights[1], height + customHeights[2], height + customHeights[3] };
        pierLayer.lowerHeightData = new int[] { belowLayer.upperHeightData[0], belowLayer.upperHeightData[1], belowLayer.upperHeightData[2], belowLayer.upperHeightData[3] };
        // The original heights share the upper array rather than holding a copy.
        pierLayer.origHeightData = pierLayer.upperHeightData;
        pierLayer.Init1();
        pierLayer.SetLandRoute(LandRouteID._INTERNAL, FloorTileLayer.LandRouteSetType.ADD_PIER);

        OnAddNewLayer(pierLayer);

        return pierLayer;
    }

    /// <summary>
    /// Any WATER layer counts, whether it is fresh water or sea.
    /// </summary>
    public bool IsAboveSeaLevel() {
        int i = layerCount;
        while (i-- > 0) {
            if (layers[i].type == FloorTileLayer.Type.WATER)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Set by the Init methods and by Deserialise; after loading they point at the last LAND and
    /// last WATER layer in decoded order.
    /// </summary>
    public FloorTileLayer landLayer;
    public FloorTileLayer seaLayer;

    public FloorTileLayer GetLandLayer() {
        return landLayer;
    }

    /// <summary>
    /// Only LAND, PIER and BRIDGE count as solid here, so ice, tunnels and road bridges are passed
    /// over.
    /// </summary>
    public FloorTileLayer GetTopSolidLayer() {
        int i = layerCount;
        while (i-- > 0) {
            FloorTileLayer.Type type = layers[i].type;
            if (type == FloorTileLayer.Type.LAND || type == FloorTileLayer.Type.PIER || type == FloorTileLayer.Type.BRIDGE) {
                return layers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the highest layer of a walkable type whose average upper height lies strictly within
    /// heightLeeway of matchHeight. With matchHeight 10 and a leeway of 2, a layer averaging 11
    /// matches and one at 12 does not; a leeway of 0 never matches.
    /// </summary>
    public FloorTileLayer GetTopWalkableLayer(int matchHeight, int heightLeeway) {
        int i = layerCount;

        while (i-- > 0) {
            switch (layers[i].type) {
                case FloorTileLayer.Type.LAND:
                case FloorTileLayer.Type.PIER:
                case FloorTileLayer.Type.ROAD_BRIDGE:
                case FloorTileLayer.Type.ICE:
                    int diff = layers[i].avgUpperHeight - matchHeight;
                    if (diff > -heightLeeway && diff < heightLeeway) {
                        return layers[i];
                    }
                    break;
            }
        }

        return null;
    }


    public FloorTileLayer GetTopCoreLayer() {
        int i = layerCount;
        while (i-- > 0) {
            FloorTileLayer.Type type = layers[i].type;
            if ((type == FloorTileLayer.Type.LAND || type == FloorTileLayer.Type.WATER)) {
                return layers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// A WATER layer counts as fresh when its top is not exactly FloorData.seaLevel.
    /// </summary>
    public FloorTileLayer GetTopFreshWaterLayer() {
        int i = layerCount;
        while (i-- > 0) {
            if (layers[i].type == FloorTileLayer.Type.WATER && layers[i].topHeight != FloorData.seaLevel)
                return layers[i];
        }

        return null;
    }

    /// <summary>
    /// Like GetTopFreshWaterLayer, but marsh layers are also accepted.
    /// </summary>
    public FloorTileLayer GetTopNonSeaLayer() {
        int i = layerCount;
        while (i-- > 0) {
            if (layers[i].type == FloorTileLayer.Type.WATER || layers[i].type == FloorTileLayer.Type.MARSH) {
                if (layers[i].topHeight != FloorData.seaLevel) return layers[i];
            }
        }

        return null;
    }

    public FloorTileLayer GetTopNonSeaLayer(FloorTileLayer.Type type) {
        int i = layerCount;
        while (i-- > 0) {
            if (layers[i].type == type && layers[i].topHeight != FloorData.seaLevel) return layers[i];
        }

        return null;
    }

    public FloorTileLayer GetTopWaterLayer() {
        int i = layerCount;
        while (i-- > 0) {
            if (layers[i].type == FloorTileLayer.Type.WATER)
                return layers[i];
        }

        return null;
    }

    public FloorTileLayer GetTopLayer() {
        // Uses layers.Count rather than layerCount and assumes the list is not empty.
        return layers[layers.Count - 1];
    }

    /// <summary>
    /// The order matters: the layer is added, the list is sorted so links exist, then Init2 runs,
    /// the renderer is told, and finally every layer is marked dirty for terrain between LockChange
    /// and UnlockChange.
    /// </summary>
    void OnAddNewLayer(FloorTileLayer newLayer) {
        layers.Add(newLayer);
        layerCount = layers.Count;

        SortLayers();

        newLayer.Init2();

        GameRender.instance.floorRender.AddFloorTileLayer(newLayer.parentTile, newLayer);

        FloorTileLayer.LockChange();
        {
            // The loop's local layerCount hides the field and is copied from it once.
            for (int layerCount = this.layerCount, i = 0; i < layerCount; i++) {
                layers[i].OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, false);
            }
        }
        FloorTileLayer.UnlockChange();
    }

    /// <summary>
    /// Clears the doomed layer's routes and unlinks it from its neighbours before removing it, then
    /// re-sorts the list. Every remaining layer except sourceLayer is marked dirty for terrain.
    /// </summary>
    public void RemoveLayer(FloorTileLayer sourceLayer, FloorTileLayer doomedLayer) {
        doomedLayer.ClearAllLandRoutes(false);

        List<FloorTileLayer> doomedLayerNeighbours = doomedLayer.GetNeighbours();
        for (int doomedLayerNeighbourCount = doomedLayerNeighbours.Count, i = 0; i < doomedLayerNeighbourCount; i++) {
            FloorTileLayer doomedLayerNeighbour = doomedLayerNeighbours[i];
            doomedLayerNeighbour.RemoveNeighbour(doomedLayer);
        }

        layers.Remove(doomedLayer);
        layerCount = layers.Count;

        GameRender.instance.floorRender.RemoveFloorTileLayer(this, doomedLayer);

        SortLayers();

        for (int i = 0; i < layerCount; i++) {
            FloorTileLayer layer = layers[i];
            if (layer != sourceLayer) {
                layer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, false);
            }
        }
    }

    public void SortLayers() {
        layers.Sort(delegate (FloorTileLayer layer1, FloorTileLayer layer2) {
            // The comparer puts the lower top first, then the lower bottom, then the lower type
            // value, so the list rises in height from index 0.
            if (layer1.topHeight < layer2.topHeight) return -1;
            if (layer1.topHeight > layer2.topHeight) return 1;
            if (layer1.lowHeight < layer2.lowHeight) return -1;
            if (layer1.lowHeight > layer2.lowHeight) return 1;
            return layer1.type.CompareTo(layer2.type);
        });

        // Rebuilds the links from scratch: the bottom layer gets no layer below and the top layer
        // gets no layer above.
        for (int i = 0; i < layerCount; i++) {
            FloorTileLayer curLayer = layers[i];
            curLayer.ResetAboveBelowLayers();

            if (i > 0) {
                curLayer.SetLayerBelow(layers[i - 1]);
            }

            if (i < layerCount - 1) {
                curLayer.SetLayerAbove(layers[i + 1]);
            }
        }

        // Runs in a second pass so that every layer's links are complete before it is called.
        for (int i = 0; i < layerCount; i++) {
            layers[i].ExternalSetBelowWater();
        }
    }

    public string PrintLayers() {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < layerCount; i++) {
            if (sb.Length > 0) sb.AppendLine();
            sb.Append(layers[i].ToString());
        }

        return sb.ToString();
    }

    public override string ToString() {
        return "[FloorTile<" + GetHashCode() + ">, coord:" + coord.ToString() + ", layers:" + layerCount + "]";
    }


    /// <summary>
    /// Writes the layers, fog map, flag, power map, owner game id (254 for none) and land mass id.
    /// Deserialise reads them back in this exact order.
    /// </summary>
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList<FloorTileLayer>(layers, buffer, offset);
        offset = DataEncoder.EncodePlayerDict(fogOfWarDict, buffer, offset);
        offset = DataEncoder.Encode(zzz_hasHiddenFogOfWarNeighbour, buffer, offset);
        offset = DataEncoder.EncodeEntityDictNullable(ownerPowerBuildingDict, buffer, offset);
        offset = DataEncoder.Encode(owner != null ? owner.gameId : (byte)254, buffer, offset);
        offset = DataEncoder.EncodeIntToByte(landMassId, buffer, offset);
        return offset;
    }



    /// <summary>
    /// Decodes the layers and restores their parent and type, picks out the land and sea layers,
    /// and sets nextLayerId. Then comes the fog map keyed by game id, which is resolved later in
    /// OnPostDeserialise. Fields newer than the buffer's bundle version are skipped: the flag below
    /// 117 and the land mass id below 252. The power map uses the non-nullable decoder below 1410.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset) {
        layers.Clear();
        offset = DataEncoder.DecodeList(out layers, buffer, offset);
        layerCount = layers.Count;
        int maxId = 0;
        for (int i = 0; i < layerCount; i++) {
            FloorTileLayer layer = layers[i];
            layer.SetParentTile(this);
            layer.SetType(layer.type);

            if (layer.type == FloorTileLayer.Type.LAND) landLayer = layer;
            if (layer.type == FloorTileLayer.Type.WATER) seaLayer = layer;

            if (layer.id > maxId) maxId = layer.id;
        }

        // maxId is taken before _NONE layers are removed, so their ids are still never reused.
        nextLayerId = maxId + 1;

        //Remove INVALID (old migration)
        int j = layers.Count;
        // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        while (j-- > 0) {
            if (layers[j].type == FloorTileLayer.Type._NONE) {
                layers.RemoveAt(j);
                // Keeps layerCount in step with each removal.
                layerCount += -1;
            }
        }

        offset = DataEncoder.DecodePlayerDict(out ppFogOfWarGameIdDict, buffer, offset);

        if (Game.instance.currentBundleVersion >= 117) {
            offset = DataEncoder.Decode(out zzz_hasHiddenFogOfWarNeighbour, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 1410) {
            offset = DataEncoder.DecodeEntityDictNullable(out ppOwnerUIdPowerBuildingDict, buffer, offset);
        } else {
            offset = DataEncoder.DecodeEntityDict(out ppOwnerUIdPowerBuildingDict, buffer, offset);
        }

        offset = DataEncoder.Decode(out ppOwnerId, buffer, offset);

        if (Game.instance.currentBundleVersion >= 252) {
            offset = DataEncoder.DecodeByteToInt(out landMassId, buffer, offset);
        }

        return offset;
    }
}
