/*
 * Records a place on a track, made of the track, the side it was entered from and a target
 * progress value, as a poolable cache item. The track is saved as its uid, or -1 when there is
 * none, and is linked again after loading; Release puts every field back to its default so a
 * reused instance starts fresh.
 */
using UnityEngine;
using Newtonsoft.Json;

// save
public class TrackSubLocation : ObjectCacheItem, ISerialisable
{
	private int ppTrackUId = -1;

	public Track track;
	public FloorIntVector2 entryDirection = FloorIntVector2.DEFAULT_ROTATION;

	public float targetProgress;

	public void OnPostDeserialise()
	{
		// A stored uid of -1 means no track was saved, so track stays null.
		if(this.ppTrackUId > -1)
		{
			this.track = Game.instance.GetEntityByUId<Track>(this.ppTrackUId);
		}
		ReusableData.SetTrackSubLocationPool(this);
	}

	#region Release

	public override void Release()
	{
		this.track = null;
		this.ppTrackUId = -1;
		this.entryDirection = FloorIntVector2.DEFAULT_ROTATION;
		this.targetProgress = 0;

		base.Release();
	}
	#endregion

	public override string ToString()
	{
		return ReusableData.FormatString("TrackSub[{0}, entry:{1}, targetProgress:{2}]", this.track, this.entryDirection, this.targetProgress);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// The order here must match Deserialise: the track uid, then the entry rotation, then the
		// target progress.
		offset = DataEncoder.Encode(track != null ? track.uid : -1, buffer, offset);
		offset = DataEncoder.EncodeRotation(this.entryDirection, buffer, offset);
		offset = DataEncoder.Encode(this.targetProgress, buffer, offset);
		
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out ppTrackUId, buffer, offset);
		offset = DataEncoder.DecodeRotation(out entryDirection, buffer, offset);
		offset = DataEncoder.Decode(out this.targetProgress, buffer, offset);
		
		return offset;
	}
}
