/*
 * Renders an ice entity. On creation it places the transform on the entity's ground tile at the
 * entity's rotation. It then asks the floor render to recheck ice on each neighbouring tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class IceRender : EntityRender {
	public Dictionary<FloorIntVector2, IceEdgeRender> edgeDict = new Dictionary<FloorIntVector2, IceEdgeRender>(FloorIntVector2IDComparer.instance);


	#region Events

	public override void OnCreation (Entity entity) {
		base.OnCreation (entity);

		OnPositionUpdated ();

		// Each neighbour coordinate is the main base layer coord plus one direction offset. Only
		// the adjacent tiles are rechecked, not this tile.
		foreach (var dir in FloorIntVector2.directions) {
			GameRender.instance.floorRender.RecheckIceNeighbours (entity.occupierData.mainBaseLayer.coord + dir);
		}
	}

	public override void Reset () {
		base.Reset ();
	}

	protected override void OnPositionUpdated () {
		GameRender.instance.floorRender.SetGroundLocationDirect (transform, entity.occupierData.mainBaseLayer, entity.occupierData.mainBaseLayer.lowHeight);
		transform.rotation = Quaternion.Euler (new Vector3(0f, (float)entity.occupierData.rotation.ConvertToDegrees(), 0f));
	}

	#endregion


}
