/*
 * In Awake, deactivates every direct child from last to first, leaving this object active.
 */
using UnityEngine;

public class AutoHideChildren : BaseMonoBehaviour
{
	void Awake()
	{
        int index = transform.childCount;
        while (index-- > 0)
        {
            transform.GetChild(index).gameObject.SetActive(false);
        }
	}
}
