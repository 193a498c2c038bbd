using TMPro;
using UnityEngine.UI;

/// <summary>
/// Info panel of the construction panel shown while a track piece is chosen. Its mode buttons choose
/// the piece proposed at the free end of the selected track; the place button lays it (the new piece
/// becomes the selection, so placing again continues the line) and the message tells why a proposed
/// piece can't be laid.
/// </summary>
public class TrackConstructionPanel2UI : BaseMonoBehaviour
{
	public TextMeshProUGUI messageLbl;
	public Button placeBtn;
	public Button removeBtn;

	/// <summary>
	/// A special or step mode, when chosen, picks the piece alone; otherwise the direction and
	/// elevation modes pick it together.
	/// </summary>
	private TrackDirectionMode directionMode = TrackDirectionMode.STANDARD;
	private TrackElevationMode elevationMode = TrackElevationMode.FLAT;
	private TrackStepMode stepMode = TrackStepMode._NONE;
	private TrackSpecialMode specialMode = TrackSpecialMode._NONE;

	private InputTrackState inputTrackState;

	public void Open()
	{
		inputTrackState = InputManager.instance.GetInputState<InputTrackState>(InputManager.InputMode.TRACK);

		InputTrackState.onSourceTrackChanged += InputTrackState_onSourceTrackChanged;
		InputTrackState.onLandModeChanged += InputTrackState_onLandModeChanged;
		InputTrackState.onProposedMessageChanged += InputTrackState_onProposedMessageChanged;

		gameObject.SetActive(true);
		InputTrackState_onSourceTrackChanged(inputTrackState.GetSourceTrack());
	}

	public void Close()
	{
		InputTrackState.onSourceTrackChanged -= InputTrackState_onSourceTrackChanged;
		InputTrackState.onLandModeChanged -= InputTrackState_onLandModeChanged;
		InputTrackState.onProposedMessageChanged -= InputTrackState_onProposedMessageChanged;

		gameObject.SetActive(false);
	}

	private void InputTrackState_onSourceTrackChanged(Track sourceTrack)
	{
		removeBtn.interactable = inputTrackState.CanRemoveTrack();
		ProposeTrack();
	}

	private void InputTrackState_onLandModeChanged(TrackLandMode trackLandMode)
	{
		ProposeTrack();
	}

	private void InputTrackState_onProposedMessageChanged()
	{
		messageLbl.text = inputTrackState.currentProposedMessage;
	}

	/// <summary>
	/// Hands the piece of the chosen modes at the source track's free end to the input state. The
	/// free end is the first of NORTH and SOUTH not linked yet, as the track debug panel previews it.
	/// With no source track, no free end or no piece of these modes, nothing is proposed.
	/// </summary>
	private void ProposeTrack()
	{
		Track sourceTrack = inputTrackState.GetSourceTrack();
		TrackProposal chosenProposal = null;
		FloorIntVector2 freeEnd = FloorIntVector2.NORTH;
		if(sourceTrack != null && sourceTrack.neighbourTrackLocalConnections.Count < 2)
		{
			if(sourceTrack.neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.NORTH))
			{
				freeEnd = FloorIntVector2.SOUTH;
			}

			foreach(TrackProposal trackProposal in InputTrackState.availableTrackProposals[sourceTrack.typeId][freeEnd])
			{
				if(specialMode != TrackSpecialMode._NONE ? trackProposal.specialMode == specialMode
					: stepMode != TrackStepMode._NONE ? trackProposal.stepMode == stepMode
					: trackProposal.directionMode == directionMode && trackProposal.elevationMode == elevationMode)
				{
					chosenProposal = trackProposal;
					break;
				}
			}
		}

		placeBtn.interactable = chosenProposal != null;
		if(chosenProposal == null)
		{
			inputTrackState.ClearProposedTrack();
			messageLbl.text = "";
			return;
		}

		chosenProposal.landMode = inputTrackState.proposedTrackLandMode;
		chosenProposal.bridgeTypeId = chosenProposal.landMode == TrackLandMode.LAND ? BridgeID._NONE : chosenProposal.trackTypeId.ToBridgeTypeId();
		InputTrackState.ProposeFromSourceTrack(chosenProposal, sourceTrack, freeEnd, out _, out _, out _);
		inputTrackState.SetProposedTrack(chosenProposal);
	}

	#region Button Actions
	public void ClickDirectionMode(TrackDirectionMode mode)
	{
		directionMode = mode;
		stepMode = TrackStepMode._NONE;
		specialMode = TrackSpecialMode._NONE;
		ProposeTrack();
	}

	public void ClickElevationMode(TrackElevationMode mode)
	{
		elevationMode = mode;
		stepMode = TrackStepMode._NONE;
		specialMode = TrackSpecialMode._NONE;
		ProposeTrack();
	}

	public void ClickStepMode(TrackStepMode mode)
	{
		stepMode = mode;
		specialMode = TrackSpecialMode._NONE;
		ProposeTrack();
	}

	public void ClickSpecialMode(TrackSpecialMode mode)
	{
		specialMode = mode;
		stepMode = TrackStepMode._NONE;
		ProposeTrack();
	}

	public void ClickLandMode(TrackLandMode mode)
	{
		inputTrackState.SetLandType(mode);
	}

	public void ClickPlace()
	{
		if(!placeBtn.interactable) { return; }

		inputTrackState.TryPlaceTrack();
	}

	public void ClickRemove()
	{
		inputTrackState.TryRemoveTrack();
	}
	#endregion
}
