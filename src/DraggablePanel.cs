using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A floating panel the player can drag around by its body. Close hides it.
/// </summary>
public class DraggablePanel : BaseMonoBehaviour, IDragHandler
{
	protected RectTransform rectTransform;

	protected virtual void Awake()
	{
		rectTransform = transform as RectTransform;
	}

	public void OnDrag(PointerEventData eventData)
	{
		transform.position += new Vector3(eventData.delta.x, eventData.delta.y, 0f);
	}

	public virtual void CustomRefresh()
	{
	}

	public virtual void Close()
	{
		gameObject.SetActive(false);
	}
}
