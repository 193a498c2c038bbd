/*
 * Dumps a Track's debug state to one label: its layer, rotation, one-way direction, signal block,
 * platforms, neighbouring tracks and local connections. It then shows which of the NORTH and SOUTH
 * ends is still unconnected and which track proposals InputTrackState offers from the first such
 * end. The Click methods set or clear the one-way direction and redraw at once. Refresh reads
 * track without a check, so it must run only between Init and Close.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using TMPro;

public class EntityDebugTrackUI : EntitySubInfoUI {

	public TextMeshProUGUI neighboursLbl;

	Track track;

	/// <summary>
	/// Reused scratch list; Refresh clears it at the start, before GetTrackNeighbours fills it.
	/// </summary>
	List<Track> neighbours = new List<Track> ();

	public void Init(Track track) {
		
		this.track = track;

		this.Open();
	}

	public override void Close() {
		base.Close ();
		this.track = null;
	}

	public override void Refresh() {

		neighbours.Clear ();
		int c;
		StringBuilder stb = new StringBuilder ();
		stb.AppendFormat ("Layer:{0}", track.occupierData.mainBaseLayer.coord);
		stb.AppendLine ();
		stb.AppendFormat ("Rotation:{0}", track.occupierData.rotation);
		stb.AppendLine ();
		stb.AppendFormat ("One Way:{0}", this.track.oneWayDirection);
		stb.AppendLine ();
		stb.AppendFormat ("Signal Block:{0}", track.trainSignalBlock);
		stb.AppendLine ();
		stb.AppendFormat ("Platforms:{0}", this.track.platformNeighbourData != null ? this.track.platformNeighbourData.platforms.PrintInlineList () : "0");
		stb.AppendLine ();
		stb.AppendLine ();
		track.GetTrackNeighbours (neighbours);
		stb.AppendFormat ("Neighbours({0}):", neighbours.Count);
        c = 0;
		for (; c < neighbours.Count; c++) {
			stb.AppendLine ();
			// Arguments are reordered in the format, so each line reads the index, then the
			// neighbour's layer coordinate, then the neighbour's ToString.
			stb.AppendFormat ("[{0}]:{2},{1}", c, neighbours[c].ToString (), neighbours [c].occupierData.mainBaseLayer.coord);
		}
		stb.AppendLine ();
		stb.AppendLine ();
		stb.Append ("neighbourTrackLocalDirections:");
		foreach (KeyValuePair<FloorIntVector2, Track> keyVal in track.neighbourTrackLocalConnections) {
			stb.AppendLine ();
			stb.AppendFormat ("[{0}]:{1}", keyVal.Key, keyVal.Value.ToString());
		}

		// Candidate ends start as NORTH and SOUTH. Any end already in
		// neighbourTrackLocalConnections is removed below, leaving only unconnected ends.
		List<FloorIntVector2> possableNextLocalDirs = new List<FloorIntVector2>{FloorIntVector2.NORTH, FloorIntVector2.SOUTH };
		c = possableNextLocalDirs.Count;
		// Walks backwards so RemoveAt never shifts an unvisited entry. With NORTH connected the
		// list becomes [SOUTH]; with both ends connected it is empty.
		while (c-- > 0) {
			FloorIntVector2 locDir = possableNextLocalDirs [c];
			if (track.neighbourTrackLocalConnections.ContainsKey (locDir)) {
				possableNextLocalDirs.RemoveAt (c);
			}
		}
		stb.AppendLine ();
		stb.AppendLine ();
		stb.Append ("possibleLocalTrackDirections:");
		c = possableNextLocalDirs.Count;
		// Printed in reverse index order, so with both ends free SOUTH is listed first as
		// possDir[1].
		while (c-- > 0) {
			stb.AppendLine ();
			stb.AppendFormat ("possDir[{0}]:{1}", c, possableNextLocalDirs [c]);
		}
		if (possableNextLocalDirs.Count > 0) {
			// With both ends free, NORTH is at index 0 and is the end whose proposals are listed.
			FloorIntVector2 nextLocalDir = possableNextLocalDirs [0];
			stb.AppendLine ();
			// Proposals are looked up first by the track's type and then by the chosen end.
			List<TrackProposal> availableNextTrackTypes = InputTrackState.availableTrackProposals [track.typeId] [nextLocalDir];
			c = availableNextTrackTypes.Count;
			while (c-- > 0) {

				TrackProposal trackProposal = availableNextTrackTypes [c];

				FloorIntVector2 sourceCoordOffset;
				FloorIntVector2 endOffset;
				FloorIntVector2 worldCoordOffset;
				InputTrackState.ProposeFromSourceTrack (trackProposal, track, nextLocalDir, out sourceCoordOffset, out endOffset, out worldCoordOffset);
				// The local offset is the source offset plus the end offset returned by
				// ProposeFromSourceTrack.
				FloorIntVector2 localCoordOffset = sourceCoordOffset + endOffset;
				TrackInfo trackPropInfo = trackProposal.trackTypeId.ToInfo ();
				// Taken straight from trackProposal.height, so the heightChange line and the
				// tP.height line always show the same value.
				int heightChangeFromSourceTrack = trackProposal.height;

				stb.AppendLine ();
				stb.AppendLine ();
				stb.AppendFormat ("avail next track[{0}]:{1}", c, trackProposal.trackTypeId);
				stb.AppendLine ();
				stb.AppendFormat ("---sourceTrackLocalConnectionPoint:{0}", nextLocalDir);
				stb.AppendLine ();
				stb.AppendFormat ("---tP.localConnectionPoint:{0}", trackProposal.localConnectionPoint);
				stb.AppendLine ();
				stb.AppendFormat ("---tP.worldRotation{0}", trackProposal.worldRotation);
				stb.AppendLine ();
				stb.AppendFormat ("---rotatedOffset:{0}", trackPropInfo.endRotation);
				stb.AppendLine ();
				stb.AppendFormat ("---endOffset:{0}", endOffset);
				stb.AppendLine ();
				// This line carries the localCoordOffset label but prints sourceCoordOffset; the
				// following line prints the summed offset.
				stb.AppendFormat ("---localCoordOffset :{0}", sourceCoordOffset);
				stb.AppendLine ();
				stb.AppendFormat ("---localCoordOffset:{0}", localCoordOffset);
				stb.AppendLine ();
				stb.AppendFormat ("---worldCoordOffset:{0}", worldCoordOffset);
				stb.AppendLine ();
				stb.AppendFormat ("---tP.layer:{0}", trackProposal.layer);
				stb.AppendLine ();
				stb.AppendFormat ("---heightChangeFromSourceTrack:{0}", heightChangeFromSourceTrack);
				stb.AppendLine ();
				stb.AppendFormat ("---tP.height:{0}", trackProposal.height);
			}
        }
        neighboursLbl.text = stb.ToString ();
	}

	void SetOneWayDirection(FloorIntVector2 dir) {
		this.track.SetOneWayDirection (dir);
		// Refresh runs right after the change so the One Way line shows the new direction.
		this.Refresh ();
	}

	public void ClickClearOneWay() {
		// ZERO is the value that clears the one-way setting.
		this.SetOneWayDirection (FloorIntVector2.ZERO);
	}

	public void ClickSetOneWayNorth() {
		this.SetOneWayDirection (FloorIntVector2.NORTH);
	}

	public void ClickSetOneWaySouth() {
		this.SetOneWayDirection (FloorIntVector2.SOUTH);
	}

}
