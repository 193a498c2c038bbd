/*
 * Base class for the info panel's sub-sections: BaseInit stores the parent panel once, Open
 * resubscribes and shows the object, and Close unsubscribes, closes the side panels and hides it.
 */
using UnityEngine;

public abstract class EntitySubInfoUI : BaseMonoBehaviour
{
	// Passed in references
	protected EntityInfo2PanelUI parentPanel;

	public abstract void Refresh();

	/// <summary>
	/// Called from the main panel. One-time.
	/// </summary>
	public void BaseInit(EntityInfo2PanelUI parentPanel)
	{
		this.parentPanel = parentPanel;
	}

	protected virtual void Open()
	{
		// Removing before adding keeps a repeated Open from subscribing the handlers twice.
		RemoveListeners();
		AddListeners();

		gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		RemoveListeners();

		GameUI.instance.entityInfoPanel2UI.CloseSidePanels();

		gameObject.SetActive(false);
	}

	public virtual void UnInitGame()
	{

	}

	protected virtual void AddListeners()
	{
	}

	protected virtual void RemoveListeners()
	{
	}
}
