using UnityEngine;

/// <summary>
/// Base of every entity's visual. GameRender creates (or takes from its pool) one per visible
/// entity, calls OnCreation, passes the entity's events through ProcessEvent and calls
/// CustomUpdate while the entity is dirty; Reset runs before it goes back to the pool.
/// </summary>
public class EntityRender : BaseMonoBehaviour
{
	public enum OutlineMode
	{
		NONE,
		GAME_SELECT_HOVER,
		SELECTION_HOVER,
		VALID_SELECTION,
		DESTROY_HOVER,
	}

	/// <summary>
	/// Shared block for per-renderer material values; GameRender creates it.
	/// </summary>
	public static MaterialPropertyBlock propertyBlock;

	public Entity entity;

	/// <summary>
	/// What the camera follows for this entity; null means the render itself is not followed.
	/// </summary>
	public Transform followTfm;

	/// <summary>
	/// Where in-world overlays (icons, prompts) sit; the render's own position when unset.
	/// </summary>
	public Transform inWorldOverlayTfm;

	private float currentDarkness = -1f;
	private Outline outline;
	private bool isDestroyHover;

	#region Main
	/// <summary>
	/// Run once on the prefab when it is registered, to find its named children.
	/// </summary>
	public virtual void ProcessChildren()
	{
	}

	public virtual void OnCreation(Entity entity)
	{
		this.entity = entity;
		currentDarkness = -1f;
	}

	public virtual void Reset()
	{
		isDestroyHover = false;
		ToggleOutline(false, OutlineMode.NONE);
		currentDarkness = -1f;
	}

	/// <summary>
	/// False when there is nothing to update, so overrides stop early.
	/// </summary>
	public virtual bool CustomUpdate()
	{
		return entity != null;
	}

	public virtual void OnUpdateGameSpeed(int gameSpeed)
	{
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}
	#endregion Main

	#region Events
	/// <summary>
	/// Handles the events every render shares. True when the event was handled here, so an
	/// override only handles the rest.
	/// </summary>
	public virtual bool ProcessEvent(EntityEvent entityEvent)
	{
		switch (entityEvent.type)
		{
			case EntityEvent.Type.OnCreation:
				OnEventCreation();
				return true;
			case EntityEvent.Type.StateChange:
				OnEventStateChange();
				return true;
			case EntityEvent.Type.PositionUpdated:
				OnPositionUpdated();
				return true;
			case EntityEvent.Type.TempPositionUpdated:
				OnTempPositionUpdated();
				return true;
			case EntityEvent.Type.PlayerChangeColour:
				OnChangeColour();
				return true;
			case EntityEvent.Type.Selectable:
				OnSelectableUpdated(entityEvent.targetInt);
				return true;
			case EntityEvent.Type.SelectableHover:
				OnSelectableHover(entityEvent.targetInt == 1);
				return true;
			case EntityEvent.Type.DestroyHover:
				isDestroyHover = entityEvent.targetInt == 1;
				ToggleOutline(isDestroyHover, OutlineMode.DESTROY_HOVER);
				return true;
			case EntityEvent.Type.EntityFogOfWarUpdated:
				OnFogOfWarUpdated((FloorTileLayerRender.OpacityType)entityEvent.targetInt);
				return true;
		}

		return false;
	}

	protected virtual void OnEventCreation()
	{
	}

	protected virtual void OnEventStateChange()
	{
	}

	protected virtual void OnPositionUpdated()
	{
	}

	protected virtual void OnTempPositionUpdated()
	{
	}

	protected virtual void OnChangeColour()
	{
	}

	protected virtual void OnSelectableUpdated(int infoInt)
	{
	}

	protected virtual void OnSelectableHover(bool isHover)
	{
	}

	public virtual void SetValid()
	{
	}

	public virtual void SetInvalid()
	{
	}
	#endregion Events

	#region Environment
	public void OnFogOfWarUpdated(FloorTileLayerRender.OpacityType opacityType)
	{
		ApplyDarkness(FloorTileLayerRender.GetEntityOpacityValue(opacityType));
	}

	/// <summary>
	/// False when the factor is the one already applied, so overrides skip the material work.
	/// </summary>
	public virtual bool ApplyDarkness(float factor)
	{
		if (currentDarkness == factor)
		{
			return false;
		}

		currentDarkness = factor;
		return true;
	}
	#endregion Environment

	#region Outline
	protected virtual GameObject GetOutlineGameObject()
	{
		return gameObject;
	}

	/// <summary>
	/// Turns the outline of the given kind on or off. A destroy hover keeps its red outline until
	/// it ends.
	/// </summary>
	public void ToggleOutline(bool isOn, OutlineMode mode)
	{
		if (!isOn || mode == OutlineMode.NONE)
		{
			if (isDestroyHover && mode != OutlineMode.DESTROY_HOVER)
			{
				return;
			}

			if (outline != null)
			{
				Destroy(outline);
				outline = null;
			}
			return;
		}

		GameObject outlineObj = GetOutlineGameObject();
		if (outlineObj == null)
		{
			return;
		}

		if (outline == null)
		{
			outline = outlineObj.AddComponent<Outline>();
			outline.OutlineMode = Outline.Mode.OutlineVisible;
			outline.OutlineWidth = 4;
		}

		outline.OutlineColor = GetOutlineColour(mode);
		outline.forceUpdate = true;
	}

	private static Color GetOutlineColour(OutlineMode mode)
	{
		switch (mode)
		{
			case OutlineMode.SELECTION_HOVER:
				return Color.yellow;
			case OutlineMode.VALID_SELECTION:
				return Color.green;
			case OutlineMode.DESTROY_HOVER:
				return Color.red;
			default:
				return Color.white;
		}
	}
	#endregion Outline

	#region Positions
	public virtual Vector3 GetInWorldOverlayPosition()
	{
		return inWorldOverlayTfm != null ? inWorldOverlayTfm.position : transform.position;
	}

	public virtual Vector3 GetTransformPoint(Vector3 pos)
	{
		return transform.TransformPoint(pos);
	}
	#endregion Positions
}
