/*
 * Exposes, through GetItemHolder, the Unity Transform that holds a unit's render item.
 */
using UnityEngine;

public interface IUnitRenderItemHolder
{
	Transform GetItemHolder();
}
