/*
 * FieldHarvestTile event that carries one floor coordinate. Release only defers to the base.
 */
using System;

public class FieldHarvestTileEvent : EntityEvent
{
	public FloorIntVector2 coord;

	public FieldHarvestTileEvent()
	{
		this.type = EntityEvent.Type.FieldHarvestTile;
	}

	public override void Release()
	{
		base.Release();
	}
}
