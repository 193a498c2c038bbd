/*
 * Debug panel for a TransportBoat with two labels. mainLbl shows the locomotor's direction, its
 * current layer and the number of vehicle stops. costsValueLbl lists each stop's building with
 * outgoing connections and their costs. Refresh must run between Init and Close, because Close
 * clears the boat.
 */
using System.Text;
using TMPro;

public class EntityDebugTransportBoatUI : EntitySubInfoUI {

	public TextMeshProUGUI mainLbl;
	public TextMeshProUGUI costsValueLbl;

	TransportBoat transportBoat;



	public void Init(TransportBoat transportBoat) {

		this.transportBoat = transportBoat;

		this.Open();
	}

	public override void Close() {
		base.Close ();
		this.transportBoat = null;
	}

	public override void Refresh() {

		StringBuilder stb = new StringBuilder();
		stb.AppendFormat ("Dir: {0}", this.transportBoat.boatLocomotorData.direction);
		stb.AppendLine ();
		stb.AppendFormat ("Loc: {0}", this.transportBoat.boatLocomotorData.currentLayer);
        stb.AppendLine ();
		stb.AppendLine ();
		stb.AppendFormat ("Stops: {0}", this.transportBoat.vehicleStops.Count);
		stb.AppendLine ();
		stb.AppendLine ();

		this.mainLbl.text = stb.ToString ();

		// A fresh builder keeps the summary text out of the costs label.
		stb = new StringBuilder();
		foreach (var vehicleSeaConnection in this.transportBoat.vehicleStops) {
			stb.Append (vehicleSeaConnection.building);
			stb.AppendLine ();

			foreach (TransportConnection connection in vehicleSeaConnection.outgoingTransportConnections) {
				// The format puts the cost, taken for ItemID._NONE, in brackets before the end
				// building; a cost of 5 gives "--OUT [5] - " followed by the building.
				stb.AppendFormat ("--OUT [{1}] - {0}", connection.GetEndBuilding (), connection.GetCost (ItemID._NONE));
				stb.AppendLine ();
			}
			// The "OUT B" lines come from the stop building's own outgoing connections and follow
			// the stop's connections.
			foreach (TransportConnection connection in vehicleSeaConnection.building.outgoingTransportConnections) {
				stb.AppendFormat ("--OUT B [{1}] - {0}", connection.GetEndBuilding (), connection.GetCost (ItemID._NONE));
				stb.AppendLine ();
			}
			stb.AppendLine ();
		}
		this.costsValueLbl.text = stb.ToString();
	}

}
