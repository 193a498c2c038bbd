/*
 * Places a utility's transform on the floor from its occupancy data: height from the main base
 * layer, and yaw from the stored rotation converted to degrees. OnCreation uses the temporary
 * occupancy data when it exists and the placed data otherwise. Each update returns without change
 * if the needed base layer is missing.
 */
using UnityEngine;

public class UtilityRender : EntityRender
{
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        
        if ((entity as Utility).tempOccupierData != null)
        {
            OnTempPositionUpdated();
        }
        else
        {
            OnPositionUpdated();
        }
    }

    protected override void OnPositionUpdated()
    {
        Utility self = entity as Utility;
        if (self?.occupierData?.mainBaseLayer == null)
            return;

        FloorRender.SetLayerHeight(transform, self.occupierData.mainBaseLayer);
        transform.rotation = Quaternion.Euler(new Vector3(0, self.occupierData.rotation.ConvertToDegrees(), 0));
    }

    protected override void OnTempPositionUpdated()
    {
        Utility self = entity as Utility;
        if (self?.tempOccupierData?.mainBaseLayer == null)
            return;

        FloorRender.SetLayerHeight(transform, self.tempOccupierData.mainBaseLayer);
        transform.rotation = Quaternion.Euler(new Vector3(0, self.tempOccupierData.rotation.ConvertToDegrees(), 0));
    }
}
