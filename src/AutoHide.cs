/*
 * Deactivates its own GameObject in Awake, so the object starts hidden.
 */
using UnityEngine;

public class AutoHide : BaseMonoBehaviour
{
	void Awake()
	{
		gameObject.SetActive(false);
	}
}
