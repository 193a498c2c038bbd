/*
 * Mirrors a sibling Toggle onto lists of GameObjects. Targets show while the toggle is on,
 * inverted targets while it is off, and both lists only while it is interactable. Disabled targets
 * show only while it is not interactable. It also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

[ExecuteInEditMode]
public class UIMatchToggle : BaseMonoBehaviour
{
	[SerializeField]
	List<GameObject> toggleTargets;
	[SerializeField]
	List<GameObject> toggleTargetsInverts;
	[SerializeField]
	List<GameObject> toggleTargetsDisabled;

	public Toggle toggle { get; private set; }

	public void Awake()
	{
		toggle = GetComponent<Toggle>();
		// Interactability is applied first because Set hides both lists whenever the toggle is not
		// interactable.
		SetInteractable(toggle.interactable);
		Set(toggle.isOn);
		toggle.onValueChanged.AddListener(Set);
	}

	/// <summary>
	/// Unity also calls Reset in the editor when the component is added or reset, which can happen
	/// before Awake sets toggle. That is why Set treats a null toggle as interactable.
	/// </summary>
	public void Reset()
	{
		Set(false);
	}

	public void Set(bool active)
	{
		// Null entries are skipped. Disabled targets are updated only by SetInteractable, never
		// here.
		foreach (var t in toggleTargets)
		{
			if (t != null)
				t.SetActive(active && (toggle == null || toggle.interactable));
		}
		foreach (var t in toggleTargetsInverts)
		{
			if (t != null)
				t.SetActive(!active && (toggle == null || toggle.interactable));
		}
	}

	public void SetInteractable(bool isInteractable)
	{
		toggle.interactable = isInteractable;
		foreach (var t in toggleTargets)
		{
			if (t != null)
				t.SetActive(isInteractable && toggle.isOn);
		}
		foreach (var t in toggleTargetsInverts)
		{
			if (t != null)
				t.SetActive(isInteractable && !toggle.isOn);
		}
		foreach (var t in toggleTargetsDisabled)
		{
			if (t != null)
				t.SetActive(!isInteractable);
		}
	}
}
