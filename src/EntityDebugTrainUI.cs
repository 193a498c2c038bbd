/*
 * Debug panel for a Train. Refresh writes one label listing the current vehicle stop and every
 * vehicle stop. It then lists the engine and each hopper in order, with its current track
 * sub-location, direction, progress along the current track and route sequence. Init stores the
 * train and opens the panel, and Close clears it, so Refresh must run between them.
 */
using UnityEngine;
using System.Text;
using TMPro;

public class EntityDebugTrainUI : EntitySubInfoUI {

	public TextMeshProUGUI mainLbl;

	Train train;



	public void Init(Train train) {

		this.train = train;

		this.Open();
	}

	public override void Close() {
		base.Close ();
		this.train = null;
	}

	public override void Refresh() {

		StringBuilder stb = new StringBuilder ();
		stb.AppendFormat ("Sea Conn: {0}", this.train.currentVehicleStop);
		stb.AppendLine ();
		stb.AppendLine ();
        // Each stop gets its own line through AppendLine's string overload.
        foreach (var vehicleStop in this.train.vehicleStops) {
			stb.AppendLine (vehicleStop.ToString ());
		}

		stb.AppendFormat ("Engine: {0}", this.train.engine.trainLocomotorData.currentTrackSubLoc);
		stb.AppendLine ();
        // The forward, progress and sequence parts have no line breaks between them, so they run
        // together on one line after the sub-location line.
        stb.AppendFormat("---forward: {0}", this.train.engine.trainLocomotorData.isMovingForwards);
		stb.AppendFormat("---cTProg: {0}, cTLen:{1}, prog:{2}", this.train.engine.trainLocomotorData.currentTrackProgress, this.train.engine.trainLocomotorData.currentTrackLength, this.train.engine.trainLocomotorData.GetProgress ());
        stb.AppendFormat("---seq: {0}", this.train.engine.trainLocomotorData.trackRouteSequence.PrintInlineList ());
		stb.AppendLine ();
		stb.AppendLine ();
		for (int i = 0; i < this.train.hoppers.Count; i++) {
			
			// The hopper index is concatenated into the format string, so only {0} is filled; for
			// example, index 2 gives "Hopper[2]: " followed by the sub-location.
			stb.AppendFormat ("Hopper["+i.ToString()+"]: {0}", this.train.hoppers[i].trainLocomotorData.currentTrackSubLoc);
			stb.AppendLine ();
			stb.AppendFormat("---forward: {0}", this.train.hoppers[i].trainLocomotorData.isMovingForwards);
			stb.AppendFormat("---cTProg: {0}, cTLen:{1}, prog:{2}", this.train.hoppers[i].trainLocomotorData.currentTrackProgress, this.train.hoppers[i].trainLocomotorData.currentTrackLength, this.train.hoppers[i].trainLocomotorData.GetProgress ());
			stb.AppendFormat("---seq: {0}", this.train.hoppers[i].trainLocomotorData.trackRouteSequence.PrintInlineList ());
			stb.AppendLine ();
			stb.AppendLine ();
		}
			
		this.mainLbl.text = stb.ToString ();
	}

}
