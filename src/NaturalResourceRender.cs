/*
 * Renders a natural resource as a pooled model whose variant depends on how full the resource is.
 * OnCreation stores the resource, picks the model for its amount and places it on the ground.
 * Amount-change events pick the model again. Darkness and fade settings are written onto the
 * current model's mesh renderers. Reset restores them, returns the model to the pool and clears
 * the stored state.
 */
using UnityEngine;

/// <summary>
/// These are pool item types with no members of their own.
/// </summary>
public class SingleFishRender : AssetPoolItem {}
public class NaturalResourceMountainMineSubRender : AssetPoolItem {}

public class NaturalResourceRender : EntityRender {
	#region Fields

	protected NaturalResourceSubRender mainObj = null;
	/// <summary>
	/// A value of -1 means no portion has been chosen yet, so the first amount check always loads a
	/// model.
	/// </summary>
	protected int currentPortion = -1;
	private NaturalResource naturalResource;
	private BoxCollider myCollider;

	#endregion


	#region Events

	public override void OnCreation (Entity entity) {
		// This is assigned before base.OnCreation runs. OnNaturalResourceAmountChange and
		// OnPositionUpdated both read it.
		naturalResource = entity as NaturalResource;
		base.OnCreation (entity);

		OnNaturalResourceAmountChange ();
		OnPositionUpdated ();
	}

	public override void Reset () {
		// Normal materials and full light are restored while mainObj is still attached, before it
		// goes back to the pool.
		SetFade (false);
		ApplyDarkness (1f);

		if (mainObj != null) {
			ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem<NaturalResourceSubRender> (mainObj);
		}
		mainObj = null;
		naturalResource = null;
		currentPortion = -1;
		base.Reset ();
	}

	public override bool ApplyDarkness (float factor) {
		if (base.ApplyDarkness (factor)) {
			propertyBlock.Clear ();
			// The light factor is halfway between factor and 1: factor 0 gives 0.5 and factor 0.6
			// gives 0.8.
			propertyBlock.SetFloat ("_LightFactor", factor + (1f - factor) / 2);

			if (mainObj != null) {
				var meshRenderers = mainObj.GetComponentsInChildren<MeshRenderer> ();
				for (int i = meshRenderers.Length; i-- > 0;) {
					meshRenderers [i].SetPropertyBlock (propertyBlock);
				}
			}
			return true;
		}
		return false;
	}

	protected override void OnPositionUpdated () {
		GameRender.instance.floorRender.SetGroundLocationDirect (transform, naturalResource.occupierData.mainBaseLayer, naturalResource.occupierData.mainBaseLayer.lowHeight);
	}

	private void OnNaturalResourceAmountChange () {
		// The portion is the fraction of max amount times 5, floored. Example: amount 37 of max
		// 100 gives floor(1.85) = 1. A full resource gives 5, which is capped to 4, so portions
		// run 0 to 4.
		var newPortion = Mathf.FloorToInt (naturalResource.amount / (float)(naturalResource.typeId.ToInfo ()).maxAmount * 5);
		if (newPortion > 4) {
			newPortion = 4;
		}

		// An unchanged portion keeps the current model, so no pool swap happens.
		if (currentPortion == newPortion) {
			return;
		} else {
			currentPortion = newPortion;
		}

		if (mainObj != null) {
			ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem<NaturalResourceSubRender> (mainObj);
			mainObj = null;
		}

		// The pool key is 50 plus the resource type id. The portion selects the variant under that
		// key.
		mainObj = ResourceSingleton<AssetPoolManager>.Instance.GetSubAssetItem<NaturalResourceSubRender> (50 + (int)naturalResource.typeId, currentPortion);
		if (mainObj != null) {
			mainObj.Activate (transform, true);
			// The resource's own rotation is applied to the model, not to this transform.
			mainObj.transform.localRotation = Quaternion.Euler (new Vector3 (0, (float)naturalResource.rotation.ConvertToDegrees (), 0));
		}
	}

	public override bool ProcessEvent (EntityEvent entityEvent) {
		if (base.ProcessEvent (entityEvent)) {
			return false;
		}

		switch (entityEvent.type) {
			case EntityEvent.Type.NaturalResourceAmountChange:
				OnNaturalResourceAmountChange ();
				return true;
		}
		return false;
	}

	/// <summary>
	/// Looks up the BoxCollider on the first call and caches it.
	/// </summary>
	BoxCollider GetCollider () {
		if (myCollider == null) {
			myCollider = GetComponent<BoxCollider> ();
		}
		return myCollider;
	}

	#endregion


	#region Public Methods

	/// <summary>
	/// Swaps each model mesh renderer between the fade and normal material for the resource type.
	/// For iron ore, coal and gold, renderer index 0 gets one material and every other index gets a
	/// second one. Types not listed keep their materials.
	/// </summary>
	public virtual void SetFade (bool isOn) {
		if (mainObj != null) {
			var meshRenderers = mainObj.GetComponentsInChildren<MeshRenderer> ();
			for (int i = meshRenderers.Length; i-- > 0;) {
				switch (naturalResource.typeId) {
					case NaturalResourceID.STONE:
						meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceStoneFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceStoneNormalMat;
						break;
					case NaturalResourceID.CLAY:
						meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceClayFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceClayNormalMat;
						break;
					case NaturalResourceID.IRON_ORE:
						if (i == 0) {
							meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceIronOreFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceIronOreNormalMat;
						} else {
							meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceIronOre2FadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceIronOre2NormalMat;
						}
						break;
					case NaturalResourceID.COAL:
						if (i == 0) {
							meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceCoalFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceCoalNormalMat;
						} else {
							meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceCoal2FadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceCoal2NormalMat;
						}
						break;
					case NaturalResourceID.SALT:
						meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceSaltFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceSaltNormalMat;
						break;
					case NaturalResourceID.QUARTZ:
						meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceQuartzFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceQuartzNormalMat;
						break;
					case NaturalResourceID.GOLD:
						if (i == 0) {
							meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceGoldFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceGoldNormalMat;
						} else {
							meshRenderers [i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceGold2FadeMat : ResourceSingleton<GlobalAssetManager>.Instance.naturalResourceGold2NormalMat;
						}
						break;
					default:
						break;
				}
			}
		}
	}

	#endregion

}
