/*
 * Parents a captain unit under its parent boat's unit holder and zeroes its local position and
 * rotation, so it rides along with the boat.
 */
using UnityEngine;

public class BoatCaptainUnitRender : UnitRender
{
	protected override void InstantRefresh()
	{
		EntityRender parentEntityRender = unit.parentEntity?.GetRender();
		if(parentEntityRender != null)
        {
			transform.SetParent((parentEntityRender as BoatRender).unitTransformHolder);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
	}
}
