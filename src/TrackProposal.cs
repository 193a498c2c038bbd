/*
 * Plain data holder for one candidate track placement, combining a track type with mode settings,
 * a bridge type, height values, a target floor layer and orientation vectors; its only behaviour
 * is a text form.
 */
using UnityEngine;

public class TrackProposal
{
	public TrackID trackTypeId;
	public FloorIntVector2 localConnectionPoint;
	public TrackDirectionMode directionMode = TrackDirectionMode._NONE;
	public TrackElevationMode elevationMode = TrackElevationMode._NONE;
	public TrackStepMode stepMode = TrackStepMode._NONE;
	public TrackSpecialMode specialMode = TrackSpecialMode._NONE;
	public BridgeID bridgeTypeId = BridgeID._NONE;
	public int heightChange;
	public FloorTileLayer layer;
	public FloorIntVector2 worldRotation;
	public FloorIntVector2 direction;
	public int height;
	public TrackLandMode landMode;

	public override string ToString()
	{
		// The text shows only the type, the connection point and the modes; the bridge, height,
		// layer and orientation values are left out.
		return ReusableData.FormatString("[TrackOrientation, trackTypeId:{0}, localConnectionPoint:{1}, directionMode:{2}, elevationMode:{3}, stepMode:{4}, specialMode:{5}, landMode:{6}", this.trackTypeId.ToString(), this.localConnectionPoint.ToString(), this.directionMode.ToString(), this.elevationMode.ToString(), this.stepMode.ToString(), this.specialMode.ToString(), this.landMode.ToString());
	}
}
