/*
 * Places one tunnel segment on the ground at its main base layer's low height, turned to its
 * occupier rotation. It shows an arch only at the ends of its parent tunnel: UpdateDetails hides
 * both arch groups, then shows the start arch on the first segment or the end arch on the last.
 * The outline uses whichever arch is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class TunnelSegmentRender : EntityRender {

	private FloorTileLayer tileLayer;
	
	private TunnelSegmentSubAssetRender subAssetRender;

	public GameObject startArchGrp;
	public GameObject startGapFillGrp;
	public GameObject endArchGrp;
	public GameObject endGapFillGrp;

	public override void OnCreation (Entity entity)
	{
		base.OnCreation (entity);
		OnPositionUpdated();

		UpdateDetails();
	}

	public override void Reset ()
	{
		base.Reset();
	}

	protected override GameObject GetOutlineGameObject()
	{
		if(startArchGrp.activeSelf)
        {
			return startArchGrp;
        }
		else if(endArchGrp.activeSelf)
        {
			return endArchGrp;
		}
		// Middle segments have no outline object.
		return null;
	}

	private void UpdateDetails()
    {
		TunnelSegment tunnelSegment = entity as TunnelSegment;
		startArchGrp.SetActive(false);
		endArchGrp.SetActive(false);

		List<TunnelSegment> tunnelSegments = tunnelSegment.parentTunnel.segments;
		int segmentIndex = tunnelSegments.IndexOf(tunnelSegment);
		// A one-segment tunnel is both first and last but gets only the start arch, because this
		// branch wins.
		if(segmentIndex == 0)
        {
			startArchGrp.SetActive(true);
        }
		else if(segmentIndex == (tunnelSegments.Count - 1))
        {
			endArchGrp.SetActive(true);
		}
    }

	protected override void OnPositionUpdated()
    {
		TunnelSegment tunnelSegment = entity as TunnelSegment;
		GameRender.instance.floorRender.SetGroundLocationDirect(transform, tunnelSegment.occupierData.mainBaseLayer, tunnelSegment.occupierData.mainBaseLayer.lowHeight);
		// Only yaw is set, from the occupier rotation converted to degrees.
		transform.rotation = Quaternion.Euler(new Vector3(0, tunnelSegment.occupierData.rotation.ConvertToDegrees(), 0));
	}
}
