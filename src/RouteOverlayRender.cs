/*
 * Builds a textured route overlay over the tile grid, with one mesh per square chunk of tiles, and
 * renders each route tile as a quad laid just above the ground. Draw classifies each tile from its
 * entry and exit directions as a piece (blank, straight, diagonal, 45 or 90 degree turn, start or
 * end) with a rotation. It groups these quads by chunk key and writes vertices, colours, UVs and
 * triangles into each chunk's mesh, which GetMesh creates on first use. SetBaseUVs turns a piece
 * and rotation into four atlas coordinates, and it reads the overlay type that Draw stores first.
 * Init has to run before Draw, because the chunk key and the vertical lift both depend on the id
 * and chunk size it stores. Clear empties the chunk meshes but keeps their objects for the next
 * Draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x02000566 RID: 1382
public class RouteOverlayRender : BaseMonoBehaviour
{
	// Token: 0x170001CA RID: 458
	// (get) Token: 0x06001C39 RID: 7225 RVA: 0x0010332D File Offset: 0x0010152D
	// (set) Token: 0x06001C3A RID: 7226 RVA: 0x00103335 File Offset: 0x00101535
	public RouteOverlayRender.Type type { get; private set; }

	// Token: 0x170001CB RID: 459
	// (get) Token: 0x06001C3B RID: 7227 RVA: 0x0010333E File Offset: 0x0010153E
	// (set) Token: 0x06001C3C RID: 7228 RVA: 0x00103346 File Offset: 0x00101546
	public int id { get; private set; }

	// Token: 0x06001C3D RID: 7229 RVA: 0x00103350 File Offset: 0x00101550
	public void Init(int id, int width, int height, int chunkSize)
	{
		// The lift gives each overlay id its own height so that overlays drawn at once do not
		// fight for depth: id 0 sits at 0.01 and id 3 at 0.01 + 3 * 0.002 = 0.016.
		this.id = id;
		this.yOffset = 0.01f + id * 0.002f;
		// Integer division, so with width 100 and chunkSize 32, xCount is 3 and the remaining 4
		// columns add no extra chunk. xCount is the stride used for the chunk key in Draw.
		this.xCount = width / chunkSize;
		this.yCount = height / chunkSize;
		this.chunkSize = chunkSize;
	}

	// Token: 0x06001C3E RID: 7230 RVA: 0x00103386 File Offset: 0x00101586
	public void SetId(int id)
	{
		// Only the id changes here. yOffset and the chunk counts keep the values from the first
		// Init, so a reused instance stays at its original lift.
		this.id = id;
	}

	// Token: 0x06001C3F RID: 7231 RVA: 0x00103390 File Offset: 0x00101590
	public void Clear()
	{
		// Only mesh data is emptied. The chunk objects and their dictionary entries stay, so
		// GetMesh reuses them and the chunks keep their positions.
		foreach (KeyValuePair<int, Mesh> keyValuePair in this.meshDict)
		{
			keyValuePair.Value.Clear();
		}
	}

	// Token: 0x06001C40 RID: 7232 RVA: 0x001033E8 File Offset: 0x001015E8
	private Mesh GetMesh(int chunkId)
	{
		// Chunk meshes are created lazily, one child object per chunk key, and are cached for the
		// lifetime of this component.
		Mesh mesh;
		if (!this.meshDict.TryGetValue(chunkId, out mesh))
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.meshChunkPrefab, base.transform, true);
			// The local position is set after instantiation, which overrides where the prefab was
			// placed. Every chunk of this overlay shares the same height, yOffset.
			Vector3 localPosition = new Vector3(0f, this.yOffset, 0f);
			gameObject.transform.localPosition = localPosition;
			gameObject.gameObject.name = "RouteOverlayMesh_" + chunkId.ToString();
			// Reading MeshFilter.mesh gives this child its own mesh instance, so writing geometry
			// for one chunk does not change the prefab or other chunks.
			mesh = gameObject.GetComponent<MeshFilter>().mesh;
			this.meshDict[chunkId] = mesh;
		}
		return mesh;
	}

	// Token: 0x06001C41 RID: 7233 RVA: 0x00103474 File Offset: 0x00101674
	public void Draw(RouteOverlayRender.Type type, List<FloorTileLayerDirectionsItem> layerDirs, float factor)
	{
		// The type is stored before classifying because SetBaseUVs reads this.type to pick harbour
		// artwork.
		this.type = type;
		// Only a lower bound is applied, so alpha never drops below 0.3 * 255 = 76.5, which
		// truncates to 76.
		if (factor < 0.3f)
		{
			factor = 0.3f;
		}
		// The previous geometry is wiped first, so chunks that the new route does not touch end up
		// empty instead of showing an old route.
		this.Clear();
		this.affectedLayersChunkDict.Clear();
		// Holds the previous item's layer. Consecutive items on the same layer produce a single
		// quad from the first of them. A layer that reappears later in the list adds another quad.
		FloorTileLayer floorTileLayer = null;
		using (List<FloorTileLayerDirectionsItem>.Enumerator enumerator = layerDirs.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				FloorTileLayerDirectionsItem floorTileLayerDirectionsItem = enumerator.Current;
				if (floorTileLayerDirectionsItem.layer != floorTileLayer)
				{
					int exitCount = floorTileLayerDirectionsItem.exitDirs.Count;
					int entryCount = floorTileLayerDirectionsItem.entryDirs.Count;
					FloorTileLayer layer = floorTileLayerDirectionsItem.layer;
					// Chunk key worked example: with chunkSize 32 and xCount 3, tile (70, 40)
					// gives 70/32 = 2, then 2 * 3 = 6, plus 40/32 = 1, so the key is 7.
					int key = layer.coord.x / this.chunkSize * this.xCount + layer.coord.y / this.chunkSize;
					List<RouteOverlayLayerInstance> chunkInstances;
					if (!this.affectedLayersChunkDict.TryGetValue(key, out chunkInstances))
					{
						// Lists are borrowed from ReusableData and handed back after the meshes
						// are built at the end of Draw.
						chunkInstances = ReusableData.GetRouteOverlayLayerInstanceList();
						this.affectedLayersChunkDict[key] = chunkInstances;
					}
					// A layer with a track occupier gets an extra 0.2 lift, so the overlay is
					// drawn above the track rather than inside it.
					RouteOverlayLayerInstance layerInstance = new RouteOverlayLayerInstance
					{
						coord = layer.coord,
						renderUpperHeightData = layer.renderUpperHeightData,
						yOffset = (layer.HasOccupier(EntityInfo.Type.TRACK) ? 0.2f : 0f)
					};
					// No entry and no exit gives a blank piece, which SetBaseUVs maps to the empty
					// atlas cell. Counts that no branch matches, such as two entries, keep the
					// instance's default status and rotation.
					if (entryCount == 0 && exitCount == 0)
					{
						layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.BLANK;
					}
					else if (entryCount == 1 && exitCount == 1)
					{
						FloorIntVector2 floorIntVector = floorTileLayerDirectionsItem.entryDirs[0];
						FloorIntVector2 floorIntVector2 = floorTileLayerDirectionsItem.exitDirs[0];
						// Equal entry and exit vectors mean the route passes straight through. For
						// example, (1,0) gives STRAIGHT with WEST rotation, and (1,1) switches to
						// STRAIGHT_DIAG with SOUTH rotation.
						if (floorIntVector == floorIntVector2)
						{
							layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT;
							if (floorIntVector.x == 1 && floorIntVector.y == 0)
							{
								layerInstance.neighbourRotation = FloorDirection.WEST;
							}
							else if (floorIntVector.x == -1 && floorIntVector.y == 0)
							{
								layerInstance.neighbourRotation = FloorDirection.EAST;
							}
							else if (floorIntVector.x == 0 && floorIntVector.y == -1)
							{
								layerInstance.neighbourRotation = FloorDirection.NORTH;
							}
							else if (floorIntVector.x == 0 && floorIntVector.y == 1)
							{
								layerInstance.neighbourRotation = FloorDirection.SOUTH;
							}
							else if (floorIntVector.x == 1 && floorIntVector.y == 1)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
								layerInstance.neighbourRotation = FloorDirection.SOUTH;
							}
							else if (floorIntVector.x == -1 && floorIntVector.y == 1)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
								layerInstance.neighbourRotation = FloorDirection.EAST;
							}
							else if (floorIntVector.x == 1 && floorIntVector.y == -1)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
								layerInstance.neighbourRotation = FloorDirection.WEST;
							}
							else if (floorIntVector.x == -1 && floorIntVector.y == -1)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
								layerInstance.neighbourRotation = FloorDirection.NORTH;
							}
						}
						else
						{
							// Differing directions are turns, and only angles of 45 and 90 are
							// matched. Any other returned angle leaves the default status and
							// rotation.
							int angleBetweenDirections = FloorIntVector2.GetAngleBetweenDirections(floorIntVector2, floorIntVector);
							if (angleBetweenDirections == 45)
							{
								// A straight entry with a diagonal exit is a straight-to-diagonal
								// turn that takes the entry's rotation. For example, entry (1,0)
								// with exit (1,1) gives TURN_STRAIGHT_DIAG_45_LEFT, WEST, and exit
								// (1,-1) gives the RIGHT variant.
								if (floorIntVector.x == 1 && floorIntVector.y == 0)
								{
									if (floorIntVector2.x == 1 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.WEST;
									}
									else if (floorIntVector2.x == 1 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.WEST;
									}
								}
								else if (floorIntVector.x == -1 && floorIntVector.y == 0)
								{
									if (floorIntVector2.x == -1 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.EAST;
									}
									else if (floorIntVector2.x == -1 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.EAST;
									}
								}
								else if (floorIntVector.x == 0 && floorIntVector.y == -1)
								{
									if (floorIntVector2.x == 1 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.NORTH;
									}
									else if (floorIntVector2.x == -1 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.NORTH;
									}
								}
								else if (floorIntVector.x == 0 && floorIntVector.y == 1)
								{
									if (floorIntVector2.x == 1 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.SOUTH;
									}
									else if (floorIntVector2.x == -1 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.SOUTH;
									}
								}
								else if (floorIntVector.x == 1 && floorIntVector.y == -1)
								{
									// A diagonal entry with a straight exit uses the
									// diagonal-to-straight pieces. Here the rotation follows the
									// exit or entry as the table sets it: entry (1,-1) with exit
									// (0,-1) gives RIGHT and NORTH, while exit (1,0) gives LEFT
									// and WEST.
									if (floorIntVector2.x == 0 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.NORTH;
									}
									else if (floorIntVector2.x == 1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.WEST;
									}
								}
								else if (floorIntVector.x == -1 && floorIntVector.y == 1)
								{
									if (floorIntVector2.x == -1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.EAST;
									}
									else if (floorIntVector2.x == 0 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.SOUTH;
									}
								}
								else if (floorIntVector.x == -1 && floorIntVector.y == -1)
								{
									if (floorIntVector2.x == -1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.EAST;
									}
									else if (floorIntVector2.x == 0 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.NORTH;
									}
								}
								else if (floorIntVector.x == 1 && floorIntVector.y == 1)
								{
									if (floorIntVector2.x == 1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.WEST;
									}
									else if (floorIntVector2.x == 0 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
										layerInstance.neighbourRotation = FloorDirection.SOUTH;
									}
								}
							}
							else if (angleBetweenDirections == 90)
							{
								// Only straight-to-straight pairs are listed for 90 degrees. For
								// example, entry (1,0) with exit (0,1) gives
								// TURN_STRAIGHT_STRAIGHT_90_LEFT, WEST. A 90 degree turn between
								// two diagonals matches no branch.
								if (floorIntVector.x == 1 && floorIntVector.y == 0)
								{
									if (floorIntVector2.x == 0 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
										layerInstance.neighbourRotation = FloorDirection.WEST;
									}
									else if (floorIntVector2.x == 0 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.WEST;
									}
								}
								else if (floorIntVector.x == -1 && floorIntVector.y == 0)
								{
									if (floorIntVector2.x == 0 && floorIntVector2.y == 1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.EAST;
									}
									else if (floorIntVector2.x == 0 && floorIntVector2.y == -1)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
										layerInstance.neighbourRotation = FloorDirection.EAST;
									}
								}
								else if (floorIntVector.x == 0 && floorIntVector.y == 1)
								{
									if (floorIntVector2.x == 1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.SOUTH;
									}
									else if (floorIntVector2.x == -1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
										layerInstance.neighbourRotation = FloorDirection.SOUTH;
									}
								}
								else if (floorIntVector.x == 0 && floorIntVector.y == -1)
								{
									if (floorIntVector2.x == 1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
										layerInstance.neighbourRotation = FloorDirection.NORTH;
									}
									else if (floorIntVector2.x == -1 && floorIntVector2.y == 0)
									{
										layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
										layerInstance.neighbourRotation = FloorDirection.NORTH;
									}
								}
							}
						}
					}
					else if ((entryCount == 1 && exitCount == 0) || (entryCount == 0 && exitCount == 1))
					{
						// A tile with only an entry is where the route ends, and a tile with only
						// an exit is where it starts.
						FloorIntVector2 floorIntVector3;
						bool isEnd;
						if (floorTileLayerDirectionsItem.entryDirs.Count > 0)
						{
							floorIntVector3 = floorTileLayerDirectionsItem.entryDirs[0];
							isEnd = true;
						}
						else
						{
							floorIntVector3 = floorTileLayerDirectionsItem.exitDirs[0];
							isEnd = false;
						}
						layerInstance.neighbourStatus = (isEnd ? FloorTileLayer.NeighbourStatus.END : FloorTileLayer.NeighbourStatus.START);
						// The same vector points opposite ways for the two ends: (1,0) gives END
						// facing WEST but START facing EAST.
						if (floorIntVector3.x == 1 && floorIntVector3.y == 0)
						{
							layerInstance.neighbourRotation = (isEnd ? FloorDirection.WEST : FloorDirection.EAST);
						}
						else if (floorIntVector3.x == -1 && floorIntVector3.y == 0)
						{
							layerInstance.neighbourRotation = (isEnd ? FloorDirection.EAST : FloorDirection.WEST);
						}
						else if (floorIntVector3.x == 0 && floorIntVector3.y == -1)
						{
							layerInstance.neighbourRotation = (isEnd ? FloorDirection.NORTH : FloorDirection.SOUTH);
						}
						else if (floorIntVector3.x == 0 && floorIntVector3.y == 1)
						{
							layerInstance.neighbourRotation = (isEnd ? FloorDirection.SOUTH : FloorDirection.NORTH);
						}
						else if (floorIntVector3.x == 1 && floorIntVector3.y == 1)
						{
							// A diagonal vector replaces the status with the diagonal end or start
							// piece. For (1,1), END_DIAG faces SOUTH and START_DIAG faces NORTH.
							if (isEnd)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
								layerInstance.neighbourRotation = FloorDirection.SOUTH;
							}
							else
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
								layerInstance.neighbourRotation = FloorDirection.NORTH;
							}
						}
						else if (floorIntVector3.x == -1 && floorIntVector3.y == 1)
						{
							if (isEnd)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
								layerInstance.neighbourRotation = FloorDirection.EAST;
							}
							else
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
								layerInstance.neighbourRotation = FloorDirection.WEST;
							}
						}
						else if (floorIntVector3.x == 1 && floorIntVector3.y == -1)
						{
							if (isEnd)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
								layerInstance.neighbourRotation = FloorDirection.WEST;
							}
							else
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
								layerInstance.neighbourRotation = FloorDirection.EAST;
							}
						}
						else if (floorIntVector3.x == -1 && floorIntVector3.y == -1)
						{
							if (isEnd)
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
								layerInstance.neighbourRotation = FloorDirection.NORTH;
							}
							else
							{
								layerInstance.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
								layerInstance.neighbourRotation = FloorDirection.SOUTH;
							}
						}
					}
					// The quad is added after classification whether or not any branch matched, so
					// every distinct layer yields exactly one quad.
					chunkInstances.Add(layerInstance);
					floorTileLayer = floorTileLayerDirectionsItem.layer;
				}
			}
		}
		Color32 color;
		// Both harbour directions share one colour. BUILDING_FLAGS, ROAD_BUSINESS and the boat
		// types fall to white.
		switch (type)
		{
		case RouteOverlayRender.Type.ITEM_ROUTE_SO_FAR:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_SO_FAR;
			break;
		case RouteOverlayRender.Type.ITEM_ROUTE_TO_GO:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_TO_GO;
			break;
		case RouteOverlayRender.Type.ITEM_ROUTE_ALL_GOOD:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_ALL_GOOD;
			break;
		case RouteOverlayRender.Type.ITEM_ROUTE_ALL_WARNING:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_ALL_WARNING;
			break;
		case RouteOverlayRender.Type.ITEM_ROUTE_ALL_ALERT:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_ALL_ALERT;
			break;
		case RouteOverlayRender.Type.HARBOUR_ROUTES_IN:
		case RouteOverlayRender.Type.HARBOUR_ROUTES_OUT:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_HARBOUR_ROUTES;
			break;
		case RouteOverlayRender.Type.BUILDING_ITEMS_IN:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_BUILDING_ITEMS_IN;
			break;
		case RouteOverlayRender.Type.BUILDING_ITEMS_OUT:
			color = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_BUILDING_ITEMS_OUT;
			break;
		default:
			color = Color.white;
			break;
		}
		// The cast truncates, so factor 0.5 gives 127.5, which becomes alpha 127, and factor 1
		// gives 255.
		color.a = (byte)(factor * 255f);
		// Each affected chunk gets its mesh rebuilt from shared scratch lists. The lists are
		// cleared per chunk so one chunk's quads never leak into another's.
		foreach (KeyValuePair<int, List<RouteOverlayLayerInstance>> keyValuePair in this.affectedLayersChunkDict)
		{
			Mesh mesh = this.GetMesh(keyValuePair.Key);
			int firstVertexIndex = 0;
			List<Vector3> tempVertices = ReusableData.tempVertices;
			tempVertices.Clear();
			List<Color32> tempColors = ReusableData.tempColors;
			tempColors.Clear();
			List<Vector2> tempUVs = ReusableData.tempUVs;
			tempUVs.Clear();
			List<int> tempTriangleList = ReusableData.tempTriangleList1;
			tempTriangleList.Clear();
			foreach (RouteOverlayLayerInstance routeOverlayLayerInstance in keyValuePair.Value)
			{
				// With no track and corner height 2, the vertex y is (2 + 0.01) * HEIGHT_SCALE.
				// With a track the lift becomes 0.21.
				float lift = 0.01f + routeOverlayLayerInstance.yOffset;
				// Height indices 0 to 3 map to corners (x, z+1), (x+1, z+1), (x, z) and (x+1, z).
				// SetBaseUVs emits its UVs in this same corner order.
				tempVertices.Add(new Vector3(routeOverlayLayerInstance.coord.x, (routeOverlayLayerInstance.renderUpperHeightData[0] + lift) * FloorTileLayerRender.HEIGHT_SCALE, 1 + routeOverlayLayerInstance.coord.y));
				tempVertices.Add(new Vector3(1 + routeOverlayLayerInstance.coord.x, (routeOverlayLayerInstance.renderUpperHeightData[1] + lift) * FloorTileLayerRender.HEIGHT_SCALE, 1 + routeOverlayLayerInstance.coord.y));
				tempVertices.Add(new Vector3(routeOverlayLayerInstance.coord.x, (routeOverlayLayerInstance.renderUpperHeightData[2] + lift) * FloorTileLayerRender.HEIGHT_SCALE, routeOverlayLayerInstance.coord.y));
				tempVertices.Add(new Vector3(1 + routeOverlayLayerInstance.coord.x, (routeOverlayLayerInstance.renderUpperHeightData[3] + lift) * FloorTileLayerRender.HEIGHT_SCALE, routeOverlayLayerInstance.coord.y));
				tempColors.Add(color);
				tempColors.Add(color);
				tempColors.Add(color);
				tempColors.Add(color);
				// For rotations 0 to 3 this appends four UVs, keeping the UV list aligned with the
				// four vertices just added.
				this.SetBaseUVs(routeOverlayLayerInstance.neighbourStatus, routeOverlayLayerInstance.neighbourRotation, tempUVs);
				// Two triangles share the 1-2 edge, (0,1,2) and (2,1,3), offset by the quad's
				// first vertex. The third quad in a chunk uses indices 8 to 11.
				tempTriangleList.Add(firstVertexIndex);
				tempTriangleList.Add(firstVertexIndex + 1);
				tempTriangleList.Add(firstVertexIndex + 2);
				tempTriangleList.Add(firstVertexIndex + 2);
				tempTriangleList.Add(firstVertexIndex + 1);
				tempTriangleList.Add(firstVertexIndex + 3);
				firstVertexIndex += 4;
			}
			// Vertices are set before triangles because Unity rejects triangle indices beyond the
			// current vertex count. The earlier Clear also means no old triangle list is left
			// pointing past a shorter vertex list.
			mesh.SetVertices(tempVertices);
			mesh.SetUVs(0, tempUVs);
			mesh.SetTriangles(tempTriangleList, 0);
			mesh.SetColors(tempColors);
		}
		this.hasDrawn = true;
		// The borrowed lists are returned only after every chunk mesh is written. The dictionary
		// is then emptied so it holds no reference to a released list.
		foreach (KeyValuePair<int, List<RouteOverlayLayerInstance>> keyValuePair in this.affectedLayersChunkDict)
		{
			ReusableData.Release(keyValuePair.Value);
		}
		this.affectedLayersChunkDict.Clear();
	}

	// Token: 0x06001C42 RID: 7234 RVA: 0x00103D54 File Offset: 0x00101F54
	public void SetBaseUVs(FloorTileLayer.NeighbourStatus neighbourStatus, FloorDirection neighbourRotation, List<Vector2> uv)
	{
		// Each atlas cell is 128 pixels, expressed as a fraction of the atlas size. On a
		// 4096-pixel-wide atlas the cell width is 128 / 4096 = 0.03125.
		float cellPixels = 128f;
		float cellWidth = cellPixels / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
		float cellHeight = cellPixels / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
		// The rotation's numeric value is read as a count of quarter turns. It chooses which
		// corner order is appended at the end.
		int quarterTurns = (int)neighbourRotation;
		TerrainOverlayInstance terrainOverlayInstance = new TerrainOverlayInstance
		{
			col = Color.white
		};
		// Harbour routes use non-directional artwork, so their start and end tiles share one
		// piece.
		bool isHarbourRoutes = this.type == RouteOverlayRender.Type.HARBOUR_ROUTES_IN || this.type == RouteOverlayRender.Type.HARBOUR_ROUTES_OUT;
		switch (neighbourStatus)
		{
		case FloorTileLayer.NeighbourStatus.STRAIGHT:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirStraight : TerrainOverlayId.RouteStraight);
			break;
		case FloorTileLayer.NeighbourStatus.START:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirStartEnd : TerrainOverlayId.RouteStart);
			break;
		case FloorTileLayer.NeighbourStatus.END:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirStartEnd : TerrainOverlayId.RouteEnd);
			break;
		case FloorTileLayer.NeighbourStatus.END_DIAG:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirStartEndDiag : TerrainOverlayId.RouteEndDiag);
			break;
		case FloorTileLayer.NeighbourStatus.START_DIAG:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirStartEndDiag : TerrainOverlayId.RouteStartDiag);
			break;
		case FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirDiag : TerrainOverlayId.RouteDiag);
			break;
		case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraight45DiagRight : TerrainOverlayId.RouteTurnStraight45DiagRight);
			break;
		case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraight45DiagLeft : TerrainOverlayId.RouteTurnStraight45DiagLeft);
			break;
		case FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirTurnDiagStraight45Left : TerrainOverlayId.RouteTurnDiagStraight45Left);
			break;
		case FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirTurnDiagStraight45Right : TerrainOverlayId.RouteTurnDiagStraight45Right);
			break;
		case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraightStraight90Right : TerrainOverlayId.RouteTurnStraightStraight90Right);
			break;
		case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT:
			terrainOverlayInstance.overlayId = (isHarbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraightStraight90Left : TerrainOverlayId.RouteTurnStraightStraight90Left);
			break;
		// CORNER_DIAG has a single piece whatever the overlay type.
		case FloorTileLayer.NeighbourStatus.CORNER_DIAG:
			terrainOverlayInstance.overlayId = TerrainOverlayId.RouteCornerDiag;
			break;
		// BLANK, and any status not listed, leaves overlayId at its default, which selects the
		// empty cell below.
		case FloorTileLayer.NeighbourStatus.BLANK:
			break;
		}
		// This is the fallback cell for blank tiles and for overlay ids missing from the atlas
		// dictionary.
		Rect rect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
		float cellX = rect.x;
		float cellY = rect.y;
		if (terrainOverlayInstance.overlayId != default(TerrainOverlayId))
		{
			GlobalAssetManager.TerrainOverlayCoord terrainOverlayCoord;
			if (ResourceSingleton<GlobalAssetManager>.Instance.terrainOverlayFloorCoordDict.TryGetValue(terrainOverlayInstance.overlayId, out terrainOverlayCoord))
			{
				cellX = terrainOverlayCoord.rect.x;
				cellY = terrainOverlayCoord.rect.y;
				if (terrainOverlayCoord.isPadded)
				{
					// Padded cells are shifted inward by 8 pixels measured against a fixed 4096,
					// which is 8 / 4096 = 0.001953125 in UV units on both axes.
					float padding = 8f;
					cellX += padding / 4096f;
					cellY += padding / 4096f;
				}
			}
		}
		// V grows upward, so the top edge of the cell is at cellY + cellHeight.
		Vector2 topLeft = new Vector2(cellX, cellY + cellHeight);
		Vector2 topRight = new Vector2(cellX + cellWidth, cellY + cellHeight);
		Vector2 bottomLeft = new Vector2(cellX, cellY);
		Vector2 bottomRight = new Vector2(cellX + cellWidth, cellY);
		// With no turn, the texture corners map straight onto the vertex corners: top-left to (x,
		// z+1) and bottom-right to (x+1, z).
		if (quarterTurns == 0)
		{
			uv.Add(topLeft);
			uv.Add(topRight);
			uv.Add(bottomLeft);
			uv.Add(bottomRight);
			return;
		}
		// Three and one quarter turns rotate the cell a quarter turn in opposite senses. For
		// example, vertex (x, z+1) receives topRight here and bottomLeft in the one-turn case.
		if (quarterTurns == 3)
		{
			uv.Add(topRight);
			uv.Add(bottomRight);
			uv.Add(topLeft);
			uv.Add(bottomLeft);
			return;
		}
		if (quarterTurns == 1)
		{
			uv.Add(bottomLeft);
			uv.Add(topLeft);
			uv.Add(bottomRight);
			uv.Add(topRight);
			return;
		}
		// A half turn gives each vertex the diagonally opposite texture corner. Any other rotation
		// value matches no branch and appends nothing.
		if (quarterTurns == 2)
		{
			uv.Add(bottomRight);
			uv.Add(bottomLeft);
			uv.Add(topRight);
			uv.Add(topLeft);
			return;
		}
	}

	// Token: 0x04001D1E RID: 7454
	public GameObject meshChunkPrefab;

	// Token: 0x04001D22 RID: 7458
	private Dictionary<int, Mesh> meshDict = new Dictionary<int, Mesh>();

	// Token: 0x04001D23 RID: 7459
	private bool hasDrawn;

	// Token: 0x04001D24 RID: 7460
	private Dictionary<int, List<RouteOverlayLayerInstance>> affectedLayersChunkDict = new Dictionary<int, List<RouteOverlayLayerInstance>>();

	// Token: 0x04001D25 RID: 7461
	private const float Y_OFFSET = 0.01f;

	// Token: 0x04001D26 RID: 7462
	private const float Y_OFFSET_INC = 0.002f;

	// Token: 0x04001D27 RID: 7463
	private float yOffset;

	// Token: 0x04001D2B RID: 7467
	private int xCount;

	// Token: 0x04001D2C RID: 7468
	private int yCount;

	// Token: 0x04001D2D RID: 7469
	private int chunkSize;

	// Token: 0x04001D2E RID: 7470
	private Color customCol;

	// Token: 0x02000567 RID: 1383
	public enum Type
	{
		// Token: 0x04001D31 RID: 7473
		BUILDING_FLAGS,
		// Token: 0x04001D32 RID: 7474
		ITEM_ROUTE_SO_FAR,
		// Token: 0x04001D33 RID: 7475
		ITEM_ROUTE_TO_GO,
		// Token: 0x04001D34 RID: 7476
		ITEM_ROUTE_ALL_GOOD,
		// Token: 0x04001D35 RID: 7477
		ITEM_ROUTE_ALL_WARNING,
		// Token: 0x04001D36 RID: 7478
		ITEM_ROUTE_ALL_ALERT,
		// Token: 0x04001D37 RID: 7479
		ROAD_BUSINESS,
		// Token: 0x04001D38 RID: 7480
		HARBOUR_ROUTES_IN,
		// Token: 0x04001D39 RID: 7481
		HARBOUR_ROUTES_OUT,
		// Token: 0x04001D3A RID: 7482
		ACTIVE_BOAT_ROUTE_RETURN,
		// Token: 0x04001D3B RID: 7483
		ACTIVE_BOAT_ROUTE_DIRECTION,
		// Token: 0x04001D3C RID: 7484
		MODIFYING_BOAT_ROUTE_RETURN,
		// Token: 0x04001D3D RID: 7485
		MODIFYING_BOAT_ROUTE_DIRECTION,
		// Token: 0x04001D3E RID: 7486
		BOAT_NAVIGATION,
		// Token: 0x04001D3F RID: 7487
		BUILDING_ITEMS_IN,
		// Token: 0x04001D40 RID: 7488
		BUILDING_ITEMS_OUT
	}
}
