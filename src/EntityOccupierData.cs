using System.Collections.Generic;
using UnityEngine;

public class EntityOccupierData : EntityDataComponent {
	public  FloorTileLayer               mainBaseLayer            = null;
	public  List<FloorTileLayer>         additionalBaseLayers     = new List<FloorTileLayer>();
	private FloorTileLayerRef            ppMainBaseLayerRef       = null;
	private List<FloorTileLayerRef>      ppAdditionalBaseLayersRefs = new List<FloorTileLayerRef>();
	public  FloorIntVector2              rotation;
	public  FloorTileLayer.OccupierType  occupierType;
	        bool                         isInstantDestruction  = true;
	public  List<FloorTileLayer>         entranceLayers;
	private List<FloorTileLayerRef>      ppEntranceLayersRefs  = null;

	public EntityOccupierData() {
		typeId = TypeID.Occupier;
	}

	public void OnCustomCreation(FloorTileLayer.OccupierType occupierType,
	                             FloorTileLayer mainBaseLayer,
	                             FloorIntVector2 mainBaseCoord,
	                             FloorIntVector2 rotation,
	                             List<FloorTileLayer> additionalBaseLayers,
	                             List<FloorTileLayer> entranceLayers) {
		this.mainBaseLayer = mainBaseLayer;
		this.rotation = rotation;
		this.occupierType = occupierType;

		if (additionalBaseLayers != null) {
			this.additionalBaseLayers = additionalBaseLayers;

			for (int i = additionalBaseLayers.Count; i-- > 0;) {
				FloorTileLayer layer = additionalBaseLayers[i];

				FloorIntVector2 offsetCoord = layer.coord - mainBaseCoord;

				if (offsetCoord.x == 0 &&
						offsetCoord.y == 0 &&
						this.mainBaseLayer != layer) {
					if (this.mainBaseLayer == null ||
					    layer.lowHeight > this.mainBaseLayer.lowHeight) {
						this.mainBaseLayer = layer;
					}
				}
			}
		}

		this.entranceLayers     = entranceLayers;
	}

	public override void OnCreation(Entity entity) {
		base.OnCreation(entity);

		mainBaseLayer.AddOccupier(entity, occupierType == FloorTileLayer.OccupierType.SEMI_HARD ? FloorTileLayer.OccupierType.HARD : occupierType, false);
		for (int i = additionalBaseLayers.Count; i-- > 0;) {
			additionalBaseLayers[i].AddOccupier(entity, occupierType, false);
		}

		RefreshFloor();
	}

	public override void OnPostCreation() {
        base.OnPostCreation();
		RefreshVisibility();
    }

	public override void OnPostDeserialise(Entity entity) {
		base.OnPostDeserialise(entity);

		mainBaseLayer = Game.instance.floorData.GetFloorTileLayerByRef(ppMainBaseLayerRef);
		if (mainBaseLayer != null) {
			mainBaseLayer.AddOccupier(entity, occupierType == FloorTileLayer.OccupierType.SEMI_HARD ? FloorTileLayer.OccupierType.HARD : occupierType, true);

			for (int i = 0, iMax = ppAdditionalBaseLayersRefs.Count; i < iMax; ++i) {
				FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(ppAdditionalBaseLayersRefs[i]);
				if (layer != null) {
					layer.AddOccupier(entity, occupierType, true);
					additionalBaseLayers.Add(layer);
				}
			}

			RefreshFloor();
		} else {
			Debug.LogFormat("OnPostDes - null mainBaseLayer for: {0}", entity);
		}

		if (entity.type == EntityInfo.Type.BUILDING) {
			entranceLayers = new List<FloorTileLayer>();

			if (ppEntranceLayersRefs == null || ppEntranceLayersRefs.Count == 0) {
				FloorTile difTile = mainBaseLayer == null ? null : Game.instance.floorData.GetFloorTile(mainBaseLayer.coord + rotation);
				if (difTile != null) {
					entranceLayers.Add(difTile.GetLandLayer());
				}
			} else {
				foreach (var layerRef in ppEntranceLayersRefs) {
					FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerByRef(layerRef);
					if (layer != null) {
						entranceLayers.Add(layer);
					}
				}
			}

#if !UNITY_EDITOR
			//Fix floating watchtower
			if (Game.instance.currentBundleVersion <= 1440 &&
			    ((Building) entity).typeId == BuildingID.Floating_Watchtower) {
				FloorTileLayer layer = GetAdditionalLayerByOffset(new FloorIntVector2(0, -2));
				layer.SetHeightOccupation(0);
				layer.parentTile.SortLayers();

				FloorTileLayer layer2 = GetAdditionalLayerByOffset(new FloorIntVector2(1, -2));
				layer2.SetHeightOccupation(0);
				layer2.parentTile.SortLayers();

				FloorTileLayer layer3 = GetAdditionalLayerByOffset(new FloorIntVector2(-1, -2));
				layer3.SetHeightOccupation(0);
				layer3.parentTile.SortLayers();
			}
#endif
		}
	}

	public override void OnDestroy() {
		if (isInstantDestruction) {
			ResetLayers();
		} else RefreshFloor();

		mainBaseLayer.RemoveOccupier(entity);
		int i = 0;
		for (; i < additionalBaseLayers.Count; ++i) {
			additionalBaseLayers[i].ClearHeightOccupation();
			additionalBaseLayers[i].RemoveOccupier();
			if (additionalBaseLayers[i].type == FloorTileLayer.Type.PIER) {
				additionalBaseLayers[i].parentTile.RemoveLayer(null, additionalBaseLayers[i]);
			}
		}

		if (isInstantDestruction &&
		    entity.type != EntityInfo.Type.FLORA &&
		    mainBaseLayer.type != FloorTileLayer.Type.BRIDGE &&
		    mainBaseLayer.type != FloorTileLayer.Type.ROAD_BRIDGE &&
		    entity.type != EntityInfo.Type.STRUCTURE) {
			var sortLayersList = ReusableData.GetLayerList();
			var removeLayerList = ReusableData.GetLayerList();
			var layerDict = ReusableData.GetLayerHash();
			var removeLayerDict = ReusableData.GetLayerHash();
			layerDict.Clear();

			if (entity.type == EntityInfo.Type.BUILDING) {
				foreach (var layer in entranceLayers) {
					if (layer.type == FloorTileLayer.Type.LAND) {
						sortLayersList.Add(layer);

					} else {
						sortLayersList.Add(layer.parentTile.GetLandLayer());
					}

				}
			}

			for (i = additionalBaseLayers.Count; i-- > 0;) {
				var additionalBaseLayer = additionalBaseLayers[i];
				if (additionalBaseLayer.type != FloorTileLayer.Type.LAND) {
					var landLayer = additionalBaseLayer.parentTile.GetLandLayer();
					if (landLayer != null) {
						removeLayerDict.Add(landLayer);
						if (layerDict.Add(additionalBaseLayer)) {
							sortLayersList.Add(landLayer);
						}
					}
				} else {
					if (layerDict.Add(additionalBaseLayer)) {
						sortLayersList.Add(additionalBaseLayer);
					}
					removeLayerDict.Add(additionalBaseLayer);
				}
			}

			foreach (var layer in sortLayersList) {
				layer.TryResetToOriginalHeights();
			}

			foreach (var layer in sortLayersList) {
				layer.TryReset2(removeLayerDict);
			}

			foreach (var layer in sortLayersList) {
				layer.ConfirmUpperHeights(true);
			}

			foreach (var layer in sortLayersList) {
				layer.parentTile.SortLayers();
			}

			ReusableData.Release(sortLayersList);
			ReusableData.Release(removeLayerList);
			ReusableData.Release(layerDict);
			ReusableData.Release(removeLayerDict);
		}

		base.OnDestroy();
	}

	public void SetDestroyMode(bool isInstant) {
		isInstantDestruction = isInstant;
	}
    
	private void RefreshVisibility() {
		if (Game.instance.gameTick < 0) {
			return;
		}
	
		if (Player.me == null) {
			entity.CreateRender();
			return;
		}
		
		if (mainBaseLayer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN) {
			entity.CreateRender();
			return;
		}

		for (int i = additionalBaseLayers.Count; i-- > 0;) {
			if (additionalBaseLayers[i].parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN) {
				entity.CreateRender();
				return;
			}
		}
	}

	public void SetPreparedDestroy() {
		mainBaseLayer.ClearTerrainOffsets(false);
		for (int i = 0 ; i < additionalBaseLayers.Count; ++i) {
			additionalBaseLayers[i].ClearTerrainOffsets(false);
		}
	}

	public void ResetLayers() {
		mainBaseLayer.ClearTerrainOffsets(false);
		for (int i = 0 ; i < additionalBaseLayers.Count; ++i) {
			additionalBaseLayers[i].ClearTerrainOffsets(false);
		}

		//Clear out external tracks
		if (entity.type == EntityInfo.Type.BUILDING &&
		    ((Building) entity).typeId.IsShaftMine()) {
			foreach (var trackOffset in ((Building) entity).GetInfo()
			                                               .GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(((Building) entity).age)
			                                               .externalTrackOffsets) {
				var offsetCoord = trackOffset;

				if (((Building)entity).isFlipped) {
					offsetCoord = FloorIntVector2.Flip(trackOffset);
				}

				offsetCoord = FloorIntVector2.Rotate(offsetCoord, rotation);
				FloorTileLayer targetLayer = Game.instance.floorData.GetLandLayer(mainBaseLayer.coord + offsetCoord);
				if (targetLayer != null) {
					targetLayer.ClearTerrainOffsets(false);
				}
			}
		}
	}

	public virtual void RefreshFloor() {
		int rotInt = 0;
		FloorIntVector2 flatRot = FloorIntVector2.ZERO;
		mainBaseLayer.SetTerrainOffsets(FloorIntVector2.ZERO, 0, false, false, null);
		switch (entity.type) {
		case EntityInfo.Type.BUILDING:
			Building building = entity as Building;
			if (building.state == Building.State.DESTROYED) {
				for (int i = additionalBaseLayers.Count; i-- > 0;) {
					additionalBaseLayers[i].SetTerrainOffsets(FloorIntVector2.ZERO, 0, false, false, null);
				}
				return;
			}
			for (int i = additionalBaseLayers.Count; i-- > 0;) {
				flatRot = additionalBaseLayers[i].coord - mainBaseLayer.coord;
				rotInt = rotation.ToRotationInt();
				if (rotInt == 2) {
					flatRot.Rotate(rotInt);
				} else if (rotInt != 0) {
					flatRot.Rotate(FloorIntVector2.GetOppositeRotationInt(rotInt));
				}
				additionalBaseLayers[i].SetTerrainOffsets(flatRot, rotInt, building.isFlipped, false, null);
			}

			if (building.typeId.IsShaftMine()) {
				foreach (var trackOffset in building.GetInfo()
				                                    .GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(building.age)
				                                    .externalTrackOffsets) {
					var offsetCoord = trackOffset;

					if (building.isFlipped) {
						offsetCoord = FloorIntVector2.Flip(trackOffset);
					}

					offsetCoord = FloorIntVector2.Rotate(offsetCoord, rotation);
					FloorTileLayer targetLayer = Game.instance.floorData.GetLandLayer(mainBaseLayer.coord + offsetCoord);
					if (targetLayer != null) {
						targetLayer.SetTerrainOffsets(trackOffset, rotation.ToRotationInt(), building.isFlipped, false, entity);
					}
				}
			}
			break;
		case EntityInfo.Type.STRUCTURE:
			for (int i = additionalBaseLayers.Count; i-- > 0;) {
				flatRot = additionalBaseLayers[i].coord - mainBaseLayer.coord;
				rotInt = rotation.ToRotationInt();
				if (rotInt == 2) {
					flatRot.Rotate(rotInt);
				} else if (rotInt != 0) {
					flatRot.Rotate(FloorIntVector2.GetOppositeRotationInt(rotInt));
				}
				additionalBaseLayers[i].SetTerrainOffsets(flatRot, rotInt, false, false, null);
			}
			break;
		case EntityInfo.Type.TRACK:
			mainBaseLayer.SetTerrainOffsets(FloorIntVector2.ZERO, rotation.ToRotationInt(), false, false, null);
			for (int i = additionalBaseLayers.Count; i-- > 0;) {
				flatRot = additionalBaseLayers[i].coord - mainBaseLayer.coord;
				rotInt = rotation.ToRotationInt();
				if (rotInt == 2) {
					flatRot.Rotate(rotInt);
				} else if (rotInt != 0) {
					flatRot.Rotate(FloorIntVector2.GetOppositeRotationInt(rotInt));
				}
				additionalBaseLayers[i].SetTerrainOffsets(flatRot, rotInt, false, false, null);
			}
			break;
		case EntityInfo.Type.NATURAL_RESOURCE: {
				flatRot = FloorIntVector2.ZERO;
				List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
				List<FloorIntVector2> sameResourcePosList = new List<FloorIntVector2>();
				foreach (FloorIntVector2 dif in directions) {
					FloorTileLayer difLayer = mainBaseLayer.GetNeighbour(dif);

					if (difLayer != null) {
						if (difLayer.occupier != null && difLayer.occupier.Is((entity as NaturalResource).typeId)) {
							sameResourcePosList.Add(difLayer.coord);
						}
					} else {
						sameResourcePosList.Add(mainBaseLayer.coord + dif);
					}
				}

				if (sameResourcePosList.Count == 0) {
					flatRot.x = 0;
				} else if (sameResourcePosList.Count == 1) {
					flatRot.x = 1;

					FloorIntVector2 firstRot = sameResourcePosList[0] - mainBaseLayer.coord;
					rotInt = firstRot.ToRotationInt();

				} else if (sameResourcePosList.Count == 2) {
					FloorIntVector2 firstRot = sameResourcePosList[0] - mainBaseLayer.coord;
					FloorIntVector2 secondRot = sameResourcePosList[1] - mainBaseLayer.coord;

					if (firstRot.x == secondRot.x || firstRot.y == secondRot.y) {
						flatRot.x = 3;

						if (firstRot.x == secondRot.x) {
							rotInt = 1;
						}
					} else {
						flatRot.x = 2;
						int dif = firstRot.ToRotationInt() - secondRot.ToRotationInt();
						if (dif > 0) {
							rotInt = firstRot.ToRotationInt();
						} else if (dif == -3) {
							rotInt = firstRot.ToRotationInt();
						} else {
							rotInt = secondRot.ToRotationInt();
						}
					}
				} else if (sameResourcePosList.Count == 3) {
					flatRot.x = 4;

					foreach (FloorIntVector2 dif in directions) {
						bool isMatch = false;
						for (int i = sameResourcePosList.Count; i-- > 0;) {
							if (sameResourcePosList[i] - mainBaseLayer.coord == dif) {
								isMatch = true;
								break;
							}
						}

						if (!isMatch) {
							rotInt = FloorIntVector2.Reverse(dif).ToRotationInt();
							break;
						}
					}
				} else {
					flatRot.x = 5;
				}

				mainBaseLayer.SetTerrainOffsets(flatRot, rotInt, false, false, null);
				break;
			}
		case EntityInfo.Type.WATER_CONTENT:
			for (int i = additionalBaseLayers.Count; i-- > 0;) {
				flatRot = additionalBaseLayers[i].coord - mainBaseLayer.coord;
				rotInt = rotation.ToRotationInt();
				if (rotInt == 2) {
					flatRot.Rotate(rotInt);
				} else if (rotInt != 0) {
					flatRot.Rotate(FloorIntVector2.GetOppositeRotationInt(rotInt));
				}
				additionalBaseLayers[i].SetTerrainOffsets(flatRot, rotInt, false, false, null);
			}
			break;
		}
	}

	public bool IsEntranceLayer(FloorTileLayer layer) {
		if (entranceLayers == null) {
			return false;
		}

		foreach (FloorTileLayer entrance in entranceLayers) {
			if (entrance == layer) {
				return  true;
			}
		}
		return  false;
	}
	
	public FloorTileLayer GetMainEntranceLayer() {
		if (entity.type != EntityInfo.Type.BUILDING) {
			return null;
		}

		if (entranceLayers.Count == 0) {
			return null;
		}
		
		return entranceLayers[0];
	}

	public void ChangeLayers(FloorTileLayer newLayer, List<FloorTileLayer> newAdditionalBaseLayers = null) {
		if (mainBaseLayer != null) {
			mainBaseLayer.RemoveOccupier();
		}
		for (int i = 0; i < additionalBaseLayers.Count; i++) {
			additionalBaseLayers[i].RemoveOccupier();
		}

		mainBaseLayer = newLayer;
		newLayer.AddOccupier(entity, occupierType, false);

		if (newAdditionalBaseLayers != null) {
			additionalBaseLayers = newAdditionalBaseLayers;
		}

		for (int i = additionalBaseLayers.Count; i-- > 0;) {
			additionalBaseLayers[i].AddOccupier(entity, occupierType, false);
		}
	}

	public FloorIntVector2 GetOffset(FloorTileLayer layer) {
		return FloorIntVector2.Rotate((layer.coord - mainBaseLayer.coord), rotation);
	}

	public bool IsAdditionalLayer(FloorIntVector2 coord) {
		foreach (FloorTileLayer item in additionalBaseLayers) {
			if (item.coord == coord) {
				return true;
			}
		}
		return false;
	}

	public bool IsAdditionalLayer(FloorTileLayer layer) {
		foreach (FloorTileLayer item in additionalBaseLayers) {
			if (item == layer) {
				return true;
			}
		}
		return false;
	}

	public FloorTileLayer GetAdditionalLayerByOffset(FloorIntVector2 coordCheck) {
		if (coordCheck.x == 0 && coordCheck.y == 0) {
			return mainBaseLayer;
		}

		coordCheck.Rotate(rotation);

		FloorTileLayer latestFoundLayer = null;
		for (int i = additionalBaseLayers.Count; i-->0;) {
			FloorTileLayer layer = additionalBaseLayers[i];
			if ((layer.coord - mainBaseLayer.coord) == coordCheck) {
				if (latestFoundLayer == null || layer.lowHeight > latestFoundLayer.lowHeight) {
					latestFoundLayer = layer;
				}
			}
		}
		return latestFoundLayer;
	}

	public override string ToString() {
		return base.ToString() + "__OccupierData";
	}

	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode(this.occupierType, buffer, offset);
		if (mainBaseLayer == null) {
			Debug.LogErrorFormat("NULL mainBaseLayer for: {0}", entity);
		}
		offset = (mainBaseLayer != null ? mainBaseLayer.GetRef() : ppMainBaseLayerRef).Serialise(buffer, offset);
		List<FloorTileLayerRef> refList = new List<FloorTileLayerRef>();
		for (int i = 0, iMax = this.additionalBaseLayers.Count; i < iMax; ++i) {
			refList.Add(this.additionalBaseLayers[i].GetRef());
		}
		offset = DataEncoder.EncodeList(refList, buffer, offset);
		offset = DataEncoder.EncodeRotation(this.rotation, buffer, offset);
		offset = DataEncoder.Encode(this.isInstantDestruction, buffer, offset);
		offset = DataEncoder.EncodeNullable(this.entranceLayers, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
		offset = DataEncoder.Decode(out this.occupierType, buffer, offset);
		this.ppMainBaseLayerRef = new FloorTileLayerRef();
		offset = this.ppMainBaseLayerRef.Deserialise(buffer, offset);
		this.ppAdditionalBaseLayersRefs = new List<FloorTileLayerRef>();
		offset = DataEncoder.DecodeList(out this.ppAdditionalBaseLayersRefs, buffer, offset);
		offset = DataEncoder.DecodeRotation(out this.rotation, buffer, offset);
		if (Game.instance.currentBundleVersion >= 241) {
			offset = DataEncoder.Decode(out this.isInstantDestruction, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 538) {
			offset = DataEncoder.DecodeNullable(out this.ppEntranceLayersRefs, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
