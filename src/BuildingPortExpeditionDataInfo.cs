/*
 * Static data for the port expedition building component: the list of expedition ids it supports,
 * written to and read from a byte buffer ahead of the fields the base component encodes.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

public class BuildingPortExpeditionDataInfo : EntityDataComponentInfo {

	// Serialise

	public List< PortExpeditionId> supportedExpeditionIds;

	// Methods

	public BuildingPortExpeditionDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Port_Expedition;
	}

	public override int Serialise (
		byte[] buffer, int offset
	)
	{
		offset = DataEncoder.Encode( this.supportedExpeditionIds, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (
		byte[] buffer, int offset
	)
	{
		offset = DataEncoder.Decode( out this.supportedExpeditionIds, buffer, offset);

		return base.Deserialise( buffer, offset);
	}

}
