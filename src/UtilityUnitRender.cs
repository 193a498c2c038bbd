/*
 * Extends the unit render for units that carry items between storage spots. Pickups and drop-offs
 * arrive as two-phase events. Phase A turns the unit toward the storage position and picks a clip
 * by shelf height. Phase B or completion reparents the item render onto the holder or back to
 * storage. CustomUpdate scrubs the chosen clip forward during A states and backward during B
 * states.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class UtilityUnitRender : UnitRender, IUnitRenderItemHolder {

	public Transform itemHolder;

	public AnimationCurve itemPickUpCrv;
	public AnimationCurve itemPickUpYCrv;
	public AnimationCurve itemDropOffCrv;
	public AnimationCurve itemDropOffYCrv;

	private const string ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_0_A = "Utility_Drop_Off_0";
	private const string ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_1_A = "Utility_Drop_Off_1";
	private const string ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_2_A = "Utility_Drop_Off_2";
	
	[Header("Audio")]
    [SoundGroup]
	public string utilityLiftSFX;
	[SoundGroup]
	public string utilityDropSFX;

	/// <summary>
	/// Re-attaches an item already being carried at creation to the holder. It then replaces the
	/// base ground-collider choice with one keyed by the worker building's type; a unit with no
	/// worker building uses layer heights.
	/// </summary>
	public override void OnCreation(Entity entity) {
		base.OnCreation(entity);
		if (unit.carryingItem != null) {
			EntityRender itemRenderer = unit.carryingItem?.GetRender();
			if (itemRenderer != null) {
				itemRenderer.transform.SetParent(itemHolder);
				itemRenderer.transform.localPosition = Vector3.zero;
				itemRenderer.transform.localRotation = Quaternion.identity;
			}
		}

		isGroundCollider = unit.workerBuilding != null
		                   && ResourceSingleton<GlobalAssetManager>.Instance.GetFloorColliderUtilityUnitSpecificBuildingId(
			                   unit.workerBuilding.typeId);
	}

	/// <summary>
	/// Pickup phase A reuses the drop-off clips, one per shelf height 0 to 2, and any other height
	/// uses the shelf 0 clip. Nothing changes when the item has no render.
	/// </summary>
	void OnStartPickUpItemUtilityA(Item item, ItemStorageLocation itemStorageLocation, int shelfHeight) {
		if (item.GetRender() == null) {
			return;
		}

		transform.LookAt(ItemRender.GetStoragePosition(itemStorageLocation));
		switch (shelfHeight) {
			case 0: {
				curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_0_A;
				break;
			}
			case 1: {
				curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_1_A;
				break;
			}
			case 2: {
				curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_2_A;
				break;
			}
			default: {
				curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_0_A;
				break;
			}
		}
	}

	void OnStartPickUpItemUtilityB(Item item) {
		OnCompletePickUpItem(item);
		MasterAudio.PlaySound3DAtVector3AndForget(utilityDropSFX, transform.position, 1f, pitch: CoreManager.instance.GetAudioGameSpeed());
	}

	/// <summary>
	/// Snaps the item to the holder and keeps only its yaw, rounded to the nearest multiple of 90
	/// degrees. A yaw of 130 leaves remainder 40 and becomes 90; 140 leaves 50 and becomes 180.
	/// </summary>
	protected virtual void OnCompletePickUpItem(Item item) {
		EntityRender itemRender = item?.GetRender();
		if (itemRender == null) {
			return;
		}
		Transform itemRenderTfm = itemRender.transform;
		itemRenderTfm.SetParent(itemHolder);
		itemRenderTfm.localPosition = Vector3.zero;
		Vector3 localEulerAngles = itemRenderTfm.localRotation.eulerAngles;
		localEulerAngles.x = 0;
		float rem = localEulerAngles.y % 90;
		if (rem < 45) {
			localEulerAngles.y -= rem;
		} else {
			localEulerAngles.y += 90 - rem;
		}
		localEulerAngles.z = 0;
		itemRenderTfm.localRotation = Quaternion.Euler(localEulerAngles);
	}
	
	/// <summary>
	/// Turns and picks a clip only when the item has a next storage location, otherwise curAnim
	/// keeps its old value. The lift sound plays either way unless bot voices are being culled.
	/// </summary>
	public void OnStartDropOffItemUtilityA(Item item, int shelfHeight) {
		if (item.nextStorageLocation != null) {
			Vector3 rot = ItemRender.GetStoragePosition(item.nextStorageLocation);
			transform.LookAt(rot);
			switch (shelfHeight) {
				case 0: {
					curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_0_A;
					break;
				}
				case 1: {
					curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_1_A;
					break;
				}
				case 2: {
					curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_2_A;
					break;
				}
				default: {
					curAnim = ANIM_UTILITY_DROP_OFF_ITEM_UTILITY_0_A;
					break;
				}
			}
		}
		if (!CameraManager.instance.shouldCullBotVoices) {
			MasterAudio.PlaySound3DAtVector3AndForget(utilityLiftSFX, transform.position, 1f, pitch: CoreManager.instance.GetAudioGameSpeed());
		}
	}
	
	/// <summary>
	/// Hands the item render back to the storage location; the cast requires the render to be an
	/// ItemRender.
	/// </summary>
	public void OnStartDropOffItemUtilityB(Item item, ItemStorageLocation itemStorageLocation) {
		ItemRender itemRender = (ItemRender) item.GetRender();
		if (itemRender == null) {
			return;
		}
		itemRender.ResetParent(itemStorageLocation);
	}

	protected virtual void OnCompleteDropOffItem(Item item, ItemStorageLocation itemStorageLocation) {
		ItemRender itemRender = (ItemRender) item.GetRender();
		if (itemRender == null) {
			return;
		}
		itemRender.ResetParent(itemStorageLocation);
	}

	/// <summary>
	/// Runs after UnitRender.ProcessEvent, which returns false for these item events. Each event is
	/// read as a UnitItemInteractionEvent, and the A events carry the shelf height in targetInt.
	/// </summary>
	public override bool ProcessEvent(EntityEvent entityEvent) {
		if (!base.ProcessEvent(entityEvent)) {
			switch (entityEvent.type) {
					case EntityEvent.Type.UnitUtilityStartPickUpItemA: {
						OnStartPickUpItemUtilityA((entityEvent as UnitItemInteractionEvent).item, (entityEvent as UnitItemInteractionEvent).itemStorageLocation, entityEvent.targetInt);
						return true;
					}
					case EntityEvent.Type.UnitUtilityStartPickUpItemB: {
						OnStartPickUpItemUtilityB((entityEvent as UnitItemInteractionEvent).item);
						return true;
					}
					case EntityEvent.Type.UnitUtilityStartDropOffItemA: {
						OnStartDropOffItemUtilityA((entityEvent as UnitItemInteractionEvent).item, entityEvent.targetInt);
						return true;
					}
					case EntityEvent.Type.UnitUtilityStartDropOffItemB: {
						OnStartDropOffItemUtilityB((entityEvent as UnitItemInteractionEvent).item, (entityEvent as UnitItemInteractionEvent).itemStorageLocation);
						return true;
					}
					case EntityEvent.Type.UnitCompleteDropOffItem: {
						OnCompleteDropOffItem((entityEvent as UnitItemInteractionEvent).item, (entityEvent as UnitItemInteractionEvent).itemStorageLocation);
						return true;
					}
				default: {
					break;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// B states reuse the clip chosen in phase A and run it backward, so progress 0.25 poses the
	/// clip at 0.75. A missing state for curAnim skips the pose.
	/// </summary>
	public override bool CustomUpdate() {
		if (base.CustomUpdate()) {
			if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION) {
				float progress;
				switch (unit.state) {
					case Unit.State.PICKING_UP_ITEM_UTILITY_A:
					case Unit.State.DROPPING_OFF_ITEM_UTILITY_A: {
						progress = unit.GetProgress();
						curAnimState = anim[curAnim];
						if (curAnimState != null) {
							curAnimState.enabled = true;
							curAnimState.weight = 1;
							curAnimState.normalizedTime = progress;
							anim.Sample();
							curAnimState.enabled = false;
						}
						break;
					}
					case Unit.State.PICKING_UP_ITEM_UTILITY_B:
					case Unit.State.DROPPING_OFF_ITEM_UTILITY_B: {
						progress = unit.GetProgress();
						curAnimState = anim[curAnim];
						if (curAnimState != null) {
							curAnimState.enabled = true;
							curAnimState.weight = 1;
							curAnimState.normalizedTime = 1.0f - progress;
							anim.Sample();
							curAnimState.enabled = false;
						}
						break;
					}
				}
			}
			return true;
		}
		return false;
	}

	public Transform GetItemHolder() {
		return itemHolder;
	}
}
