/*
 * A job that keeps a list of coast coordinates and writes it ahead of the base job data. Process
 * returns true on every path and ShouldKeep returns false.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2CheckBoatBuildingsJob : AI2Job
{
    /// <summary>
    /// Filled through AddCoastCoord. It keeps insertion order, and duplicates are kept.
    /// </summary>
    public List <FloorIntVector2> coastCoords = new List<FloorIntVector2>();
    public override byte byteTypeId
    {
        get { return (byte)Type.CheckBoatBuildings; }
        set { }
    }
    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);

    }
    public void AddCoastCoord(FloorIntVector2 coord)
    {
        this.coastCoords.Add(coord);
    }
    public override bool ShouldKeep()
    {
        return false;
    }

	/// <summary>
	/// All three branches return true, so the harbour checks do not change the result.
	/// </summary>
	public override bool Process(ref AI2JobProcessLog processLog)
    {
		if (logicData.player.CanPlaceBuildingAtAge(BuildingID.Harbour, Age.LEVEL_1))
		{
			return true;
		}
		else if (logicData.player.buildingCountDict.TryGetValue(BuildingID.Harbour, out int harbourCount) && harbourCount > 0)
		{
			return true;
		}
        return true;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList(this.coastCoords, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Reads the list at the position where Serialise writes it, so the two methods must keep the
    /// same order.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out this.coastCoords, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
