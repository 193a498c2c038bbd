/*
 * Keeps a building's floor tile layers and saves them as layer refs. Deserialise only stores the
 * decoded refs, and OnPostDeserialise must run afterwards to resolve each ref through the game's
 * floor data and append the resulting layer.
 */
using System.Collections.Generic;

public class BuildingAcreageData : EntityDataComponent
{
	private List<FloorTileLayerRef> ppLayerRefs;

	public List<FloorTileLayer> layers = new List<FloorTileLayer>();

	public BuildingAcreageData()
	{
		this.typeId = EntityDataComponent.TypeID.Building_Acreage;
	}

	public override void OnPostDeserialise( Entity entity )
	{
		base.OnPostDeserialise( entity );

		int length = this.ppLayerRefs.Count;
		for(int i = 0; i < length; i++)
		{
			this.layers.Add( Game.instance.floorData.GetFloorTileLayerByRef( this.ppLayerRefs[i] ) );
		}
	}

	public override int Serialise( byte[] buffer, int offset )
	{
		List<FloorTileLayerRef> layerRefs = new List<FloorTileLayerRef>();
		int length = this.layers.Count;
		for(int i = 0; i < length; i++)
		{
			layerRefs.Add( this.layers[i].GetRef() );
		}
		offset = DataEncoder.EncodeList<FloorTileLayerRef>( layerRefs, buffer, offset );

		// The ref list is written before the base component's data, so Deserialise has to decode
		// it first, in the same order.
		return base.Serialise( buffer, offset );
	}

	public override int Deserialise( byte[] buffer, int offset )
	{
		offset = DataEncoder.DecodeList<FloorTileLayerRef>( out this.ppLayerRefs, buffer, offset );
		
		return base.Deserialise( buffer, offset );
	}
}
