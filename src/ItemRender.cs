/*
 * Positions and animates the view of an item. OnCreation and SetStoragePosition place the item in
 * its storage slot, and hand boat and train hopper containers to those renders. ProcessEvent
 * routes storage, pick-up, creation and in-storage move events to handlers. The move handlers set
 * fromPos, toPos and posMoveCrv, and CustomUpdate reads them on later updates to interpolate while
 * the entity's position is dirty. Highlighter overlays come from the asset pool and go back to it
 * on replacement or Reset.
 */
using System;
using UnityEngine;

public class ItemRender : EntityRender {

	InWorldItemHighlighterOverlayUI highlighterOverlay;

	/// <summary>
	/// These are the start and end world positions of an in-storage nudge or drop. CustomUpdate
	/// lerps between them by the curve's value at the item's progress.
	/// </summary>
	private Vector3 fromPos;
	private Vector3 toPos;
	/// <summary>
	/// This curve eases the lerp. While it is null, CustomUpdate leaves the position unchanged.
	/// </summary>
	private AnimationCurve posMoveCrv;

	public override void OnCreation (Entity entity) {
		base.OnCreation (entity);

		var item = entity as Item;
		if (item == null) {
			Debug.Log ("--entity:" + entity);
		}

		if (item.currentStorageLocation != null && item.currentStorageLocation.storageBlock != null) {
			if (entity is Item && item.currentStorageLocation.storageBlock.entityStorage.entity is Boat) { // check boat storage
				var boatRender = item.currentStorageLocation.storageBlock.entityStorage.entity.GetRender () as BoatRender;
				if (boatRender != null) {
					BoatRender.ResolveItem (boatRender, this, item.currentStorageLocation, false);
				}
			} else if (entity is Item && item.currentStorageLocation.storageBlock.entityStorage.entity is TrainHopper) { // check train storage
				
				var trainRender = item.currentStorageLocation.storageBlock.entityStorage.entity.GetRender () as TrainHopperRender;
				if (trainRender != null) {
					TrainHopperRender.ResolveItem (trainRender, this, (entity as Item).currentStorageLocation, false);
				}
			}
		}

		// Only Nudge and Drop get a curve here; other modes keep the current curve, and
		// CustomUpdate skips interpolation while it is null.
		switch (item.positionChangeMode) {
			case Item.PositionChangeMode.Nudge:
				posMoveCrv = ResourceSingleton<GlobalAssetManager>.Instance.shelfMoveBackCrvs [0];
				break;
			case Item.PositionChangeMode.Drop:
				posMoveCrv = ResourceSingleton<GlobalAssetManager>.Instance.shelfDropCrv;
				break;
			default:
				break;
		}

		foreach (var subItemRender in transform.GetComponentsInChildren<SubItemRender> ()) {
			subItemRender.OnCreation (entity);
		}
	}

	public override void Reset () {
		if (highlighterOverlay != null) {
			RemoveHighlighterOverlay ();
		}

		transform.rotation = Quaternion.Euler (Vector3.up);
		base.Reset ();
	}

	public override bool ProcessEvent (EntityEvent entityEvent) {
		// Only the item-specific cases below return true.
		if (base.ProcessEvent (entityEvent)) {
			
		} else {
			switch (entityEvent.type) {
				case EntityEvent.Type.ItemAddedToStorage:
					SetStoragePosition ((entityEvent as ItemAddedToStorageEvent).itemStorageLocation);
					return true;
				case EntityEvent.Type.ItemPickedUp:
					OnStartPickUp ((entityEvent as EntityItemPickedUpEvent).unit);
					return true;
				case EntityEvent.Type.ItemCreation:
					// targetInt is scaled by 0.1 before it reaches the creation overlay, so 5
					// becomes 0.5.
					GameUI.instance.CreateInWorldItemCreationOverlay (entity as Item, this, entityEvent.targetInt * 0.1f);
					return true;
				case EntityEvent.Type.ItemStartMoveWithinStorage:
					OnStartItemMovedWithinStorage (entityEvent as ItemNudgedWithinStorageEvent);
					return true;
				case EntityEvent.Type.ItemStartDropWithinStorage:
					OnStartItemDroppedWithinStorage (entityEvent as ItemDroppedWithinStorageEvent);
					return true;
				default :
					break;
			}
		}
		return false;
	}

	private void OnStartItemMovedWithinStorage (ItemNudgedWithinStorageEvent itemMovedWithinStorageEvent) {
		fromPos = transform.position;
		toPos = GetStoragePosition (itemMovedWithinStorageEvent.toStorageLocation, false, Space.World);
		// Shelf levels 0, 1 and 2 pick the matching move-back curve. Any other level falls back to
		// curve 0.
		switch (itemMovedWithinStorageEvent.toStorageLocation.GetShelfLevel ()) {
			case 0:
				posMoveCrv = ResourceSingleton<GlobalAssetManager>.Instance.shelfMoveBackCrvs [0];
				break;
			case 1:
				posMoveCrv = ResourceSingleton<GlobalAssetManager>.Instance.shelfMoveBackCrvs [1];
				break;
			case 2:
				posMoveCrv = ResourceSingleton<GlobalAssetManager>.Instance.shelfMoveBackCrvs [2];
				break;
			default:
				posMoveCrv = ResourceSingleton<GlobalAssetManager>.Instance.shelfMoveBackCrvs [0];
				break;
		}
	}

	private void OnStartItemDroppedWithinStorage (ItemDroppedWithinStorageEvent itemDroppedWithinStorageEvent) {
		fromPos = transform.position;
		toPos = GetStoragePosition (itemDroppedWithinStorageEvent.storageLocation, false, Space.World);
		posMoveCrv = ResourceSingleton<GlobalAssetManager>.Instance.shelfDropCrv;
	}

	protected override void OnEventCreation () {

	}

	protected void OnStartPickUp (Unit unit) {
		if (unit.TryGetRender (out EntityRender unitRender)) {
			var myTrans = transform;
			// The unit's render must implement IUnitRenderItemHolder. The item is reparented to
			// its holder at zero local offset.
			myTrans.SetParent ((unitRender as IUnitRenderItemHolder).GetItemHolder ());
			myTrans.localPosition = Vector3.zero;
			var eulerAngles = myTrans.localRotation.eulerAngles;
			eulerAngles.x = 0f;
			// This snaps yaw to the nearest multiple of 90 degrees. For 130 the remainder is 40,
			// giving 90; for 140 the remainder is 50, giving 180. Pitch and roll are zeroed.
			var yAngle = eulerAngles.y % 90f;
			if (yAngle < 45f) {
				eulerAngles.y -= yAngle;
			} else {
				eulerAngles.y += 90f - yAngle;
			}
			eulerAngles.z = 0f;
			myTrans.localRotation = Quaternion.Euler (eulerAngles);
		}
	}

	public void ResetParent (ItemStorageLocation itemStorageLocation = null) {
		// The item is reparented under the floor render's item container. The storage position is
		// applied only when a location is given.
		transform.SetParent (GameRender.instance.floorRender.items);
		if (itemStorageLocation != null) {
			SetStoragePosition (itemStorageLocation);
		}
	}

	protected void SetStoragePosition (ItemStorageLocation itemStorageLocation) {
		Vector3 pos = Vector3.zero;
		if (itemStorageLocation != null && itemStorageLocation.storageBlock != null) {
			// Flags and buildings get a world position computed here, with yaw snapped. Boats and
			// train hoppers place the item through their own render. Any other storage entity
			// leaves the item where it is.
			if (itemStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.FLAG || (itemStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.BUILDING)) {
				var myTrans = transform;
				myTrans.SetParent (GameRender.instance.floorRender.items);
				pos = GetStoragePosition (itemStorageLocation, false, Space.World);
				myTrans.position = pos;
				var eulerAngles = myTrans.localRotation.eulerAngles;
				// This is the same 90-degree yaw snap as in OnStartPickUp, but pitch and roll are
				// kept.
				var yAngle = eulerAngles.y % 90f;
				if (yAngle < 45f) {
					eulerAngles.y -= yAngle;
				} else {
					eulerAngles.y += 90f - yAngle;
				}
				myTrans.localRotation = Quaternion.Euler (eulerAngles);
			} else {
				if (itemStorageLocation.storageBlock.entityStorage.entity is Boat) { // check boat storage
					var boatRender = itemStorageLocation.storageBlock.entityStorage.entity.GetRender () as BoatRender;
					if (boatRender != null) {
						BoatRender.ResolveItem (boatRender, this, itemStorageLocation, false);
					}
				} else if (itemStorageLocation.storageBlock.entityStorage.entity is TrainHopper) { // check train storage
					var trainRender = itemStorageLocation.storageBlock.entityStorage.entity.GetRender () as TrainHopperRender;
					if (trainRender != null) {
						TrainHopperRender.ResolveItem (trainRender, this, itemStorageLocation, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// The position is the block coord (x to x, y to z) plus the slot sub-location, with height
	/// equal to shelf height times 0.3 unless isFloor. Example: coord (2, 5), sub-location (0.25,
	/// 0.5) and shelf height 2 give (2.25, 0.6, 5.5).
	/// </summary>
	public static Vector3 GetStoragePosition (ItemStorageLocation storageLocation, bool isFloor = false, Space space = Space.Self, Item debugItemRef = null) {
		Vector3 pos = Vector3.zero;
		pos.x = storageLocation.storageBlock.coord.x;

		if (!isFloor) {
			pos.y = storageLocation.storageBlock.GetShelfHeight (storageLocation.slotId) * 3f * 0.1f;
		}

		pos.z = storageLocation.storageBlock.coord.y;

		var subPos = storageLocation.GetSlotSubLocation (true);
		pos.x += subPos.x;
		pos.z += subPos.y;

		// In world space, flag storage is offset by the flag tile's world position. Other storage
		// is transformed through its entity's render, and stays local if that render is null.
		if (space == Space.World) {
			if (storageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.FLAG) {
				pos += FloorRender.GetWorldPosition (storageLocation.storageBlock.entityStorage.entity.occupierData.mainBaseLayer);
			} else {
				var storageEntityRender = storageLocation.storageBlock.entityStorage.entity.GetRender ();
				if (storageEntityRender != null) {
					pos = storageEntityRender.GetTransformPoint (pos);
				}
			}

			// Incoming storage of the colony ship is raised by a further 0.6.
			if (storageLocation.storageBlock.entityStorage.type == EntityStorageData.StorageType.Incoming
				&& storageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.BUILDING
				&& (storageLocation.storageBlock.entityStorage.entity as Building).typeId == BuildingID.Colony_Ship ) {
				pos.y += 0.6f;
			}
		}

		return pos;
	}

	public InWorldItemHighlighterOverlayUI AddHighlighterOverlay (Item item, bool isSelected) {
		if (highlighterOverlay != null) {
			RemoveHighlighterOverlay ();
		}

		
		// An item headed for storage on its owner's headquarters gets no overlay, and the method
		// returns null. Any previous overlay has already been removed by this point.
		if (item.nextStorageLocation != null && item.nextStorageLocation.storageBlock.entityStorage.entity == item.ownerData.owner.headquarters) {
			return null;
		}
		
		highlighterOverlay = GameUI.instance.CreateInWorldItemHighlighter (item, this, isSelected);
		return highlighterOverlay;
	}

	public void RemoveHighlighterOverlay () {
		if (highlighterOverlay == null) {
			return;
		}
		// The overlay goes back to the asset pool and the reference is cleared, so a second call
		// returns early.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldItemHighlighterOverlayUI> (highlighterOverlay);
		highlighterOverlay = null;
	}

	public override bool CustomUpdate () {
		if (base.CustomUpdate ()) {
			// Interpolation happens only when the base update reports true and the entity's
			// POSITION dirty flag is set.
			if ((entity.dirtyTypes & EntityDirtyType.POSITION) == EntityDirtyType.POSITION) {
				var progress = (entity as Item).GetProgress ();
				if (posMoveCrv != null) {
					transform.position = Vector3.Lerp (fromPos, toPos, posMoveCrv.Evaluate (progress));
				}
			}

			return true;
		}

		return false;
	}
}
