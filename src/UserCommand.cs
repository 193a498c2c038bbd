/*
 * Base type for player commands. Each subclass fixes its type through byteTypeId, carries its own
 * fields and overrides Process to apply itself to the game. Serialise in a subclass writes the
 * subclass fields and then calls the base, which appends uid, timestamp, playerId and
 * preparedCommandUId; Deserialise must read in that same order. Prepare numbers commands from a
 * static counter shared by every command, which ResetPreparedCount sets back to zero. OnProcessed
 * raises onProcessed for listeners, while ProcessReplay and GetFocusLayer are hooks that do
 * nothing by default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserCommand : IExtSerialisable
{
    /// <summary>
    /// Values are cast to and from a byte in byteTypeId, so each must fit in 0–255. Existing
    /// numbers must keep their meaning, because Deserialise tests typeId against two of them when
    /// decoding older data. Some values in the numbering are skipped.
    /// </summary>
    public enum Type {
        Create_Building = 0,
        Create_Structure = 1,
        Create_Road = 2,
        Create_Track = 3,
        Start_Tech_Research = 4,
        Do_Sculpt = 5,

        Change_Item_Transport_Priority = 6,
        Clear_Structures = 7,
        ZzzChange_Building_Type_Energy_Demand = 8,
        Destroy_Building = 9,
        Destroy_Structure = 10,
        Destroy_Flag = 11,
        Zzz_Change_Global_Residence_Balance = 12,
        Add_Building_Storage_Rule = 13,
        Change_Building_Storage_Rule = 14,
        Remove_Building_Storage_Rule = 15,
        Zzz_Add_Building_Worker = 16,
        Change_Residence_Auto_Upgrade = 17,
        Zzz_Add_Extra_Building_Flag = 18,
        Add_Flag_Building_Transport_Rule = 19,
        Remove_Flag_Transport_Rule = 20,
        Create_Train = 21,
        Destroy_Item = 22,
        Zzz_Add_Train_Stop = 23,
        Remove_Train_Stop = 24,
        Add_Vehicle_Stop_Transport_Rule = 25,
        Remove_Vehicle_Stop_Transport_Rule = 26,
        _Dep_Confirm_Boat_Modified_Vehicle_Stops = 27,
        _Dep_Confirm_Train_Modified_Vehicle_Stops = 28,
        Clear_Port_Calls = 29,
        Clear_Train_Stops = 30,
        Change_Train_Control_State = 31,
        Advance_Train_Station = 32,
        Create_Test_Transport_Boat = 33,

        Remove_Building_Import_Rule = 34,
        Zzz_Add_Port_Call = 35,
        Remove_Port_Call = 36,
        Zzz_Destroy_Path = 38,
        Zzz_Confirm_Modified_Train_Station_Stops = 39,
        Add_Building_Import_Rule = 40,
        Add_Building_Export_Rule = 41,
        Remove_Building_Export_Rule = 42,
        Change_Transport_Boat_Control_State = 43,
        Advance_Transport_Boat_Port = 44,
        Start_Boat_Construction = 45,
        Cancel_Boat_Construction = 46,

        Zzz_Start_Train_Construction = 47,
        Zzz_Cancel_Train_Construction = 48,
        Add_Player = 49,
        Change_Building_Military_Fire = 50,
        Change_Building_Production_Balance = 51,

        Zzz_Change_Building_Energy_Consumption_Rate = 52,
        Destroy_Land_Route = 53,
        Remove_Track = 54,
        Destroy_Bridge = 55,
        Sync_Check = 56,

        Change_Entity_Name = 57,
        Change_Building_Construction_Priority = 58,
        Change_Item_Demand_Source_Type_Priority = 59,
        Remove_Trade_Terminal_Supply_Rule = 60,
        Assign_Harbour_Expedition_Ship = 61,
        Cancel_Colony_Ship = 62,
        Prepare_Colony_Ship_Expedition_Resources = 63,
        Cancel_Colony_Ship_Resources = 64,
        Navigate_Boat = 65,
        Assign_Expedition_Boat_New_Harbour = 66,
        Change_Transport_Boat_Navigation_State = 67,
        Change_Building_Military_Arming = 68,
        Change_Building_Upgrade = 69,
        Add_Trade_Terminal_Selling_Rule = 70,
        Remove_Trade_Terminal_Selling_Rule = 71,
        Add_Trade_Terminal_Purchase_Order = 72,
        Remove_Trade_Terminal_Purchase_Order = 73,
        Add_Building_Priority_Layers = 74,
        Remove_Building_Priority_Layers = 75,
        Change_Player_Relationship = 76,
        Set_Military_Priority_Building = 77,
        Remove_Military_Priority_Building = 78,
        Do_Sculpt_Reset = 79,
        Change_Trade_Terminal_Supply_Rule_Amount = 80,
        Auto_Draw_Structures = 81,
        Create_Path = 82,
        Destroy_Path_Tile = 83,

        Increase_Military_Size = 84,
        Add_Trade_Terminal_Supply_Rule = 85,
        Change_Resource_Collector_Natural_Resource_Type = 86,
        Clear_All_Building_Priority_Layers = 87,
        Scout = 88,
        Cancel_Tech_Research = 89,
        Change_Building_Production_State = 90,
        Change_Trade_Terminal_Selling_Rule_Amount = 91,
        Change_Trade_Terminal_Purchase_Order_Amount = 92,
        Engage_Market_Contract = 93,
        Unengage_Market_Contract = 94,
        Remove_Finished_Market_Contract = 95,
        Load_Game = 96,
        Change_Colony_Name = 97,
        Destroy_Boat = 98,
        Destroy_Track = 99,
        Destroy_Train = 100,
        Do_Sculpt_Side_Reset = 101,
        Cancel_Expedition = 102,
        Change_Item_Demand_Source_Type_Building_Type_Priority = 103,
        Change_Building_Prioritisation = 104,
        Change_Building_Storage_Force_Export = 105,
        Change_Item_Category_Demand_Source_Type_Building_Type_Priority = 106,
        Change_Forestry_Tree_Type = 107,
        Add_Boat_Transport_Rule = 108,
        Add_Building_Transport_Rule = 109,
        Remove_Building_Transport_Rule = 110,
        Change_Building_Construction_Status = 111,
        Change_Track_One_Way_Signal = 112,
        Change_Building_Upgrade_Status = 113,
        Change_Building_Research_Status = 114,
        Zzz_Change_Building_Storage_Temporary_Storage_Type = 115,
        Change_Building_Settings = 116,
        Change_Flag_Settings = 117,
        Change_Item_Category_Demand_Source_Type_Priority = 118,
        Create_Resource = 119,
        Start_Building_Deconstruction = 120,
        Clear_Building_Export_Rules = 121,

        Change_Building_Production_Clearance_Mode = 123,
        Clear_Storage_Yard_Resources = 124,
        Create_Flag = 125,
        Change_Vehicle_Stops_Modification_State = 126,
        Confirm_Boat_Modified_Vehicle_Stops_2 = 127,
        Confirm_Train_Modified_Vehicle_Stops_2 = 128,
        Cancel_Boat_Expedition_New_Harbour = 129,
        Create_Road_Bridge = 130,
        Assign_Road_Bridge_Construction_Depot = 131,
        Unassign_Road_Bridge_Construction_Depot = 132,
        Remove_Road_Bridge = 133,
        Clear_All_Building_Priority_Entities = 134,
        Add_Building_Priority_Entities = 135,
        Remove_Building_Priority_Entities = 136,
        Add_Allied_Trade_Terminal_Contribution_Rule = 137,
        Remove_Allied_Trade_Terminal_Contribution_Rule = 138,
        Add_Allied_Trade_Terminal_Withdrawal_Order = 139,
        Remove_Allied_Trade_Terminal_Withdrawal_Order = 140,
        Change_Allied_Trade_Terminal_Contribution_Rule_Amount = 141,
        Change_Allied_Trade_Terminal_Withdrawal_Order_Amount = 142,
        Change_Colony_Colour = 143,
        Create_Tunnel = 144,
        Remove_Tunnel = 145,
        Concede_Game = 146,
        Add_Resource_Exchange_Request = 147,
        Remove_Resource_Exchange_Request = 148,
        Change_Resource_Exchange_Request_Amount = 149,

        Multiplayer_Sync_Check = 160,

		Force_Complete_Worker_Processing = 190,
		Force_Return_To_Idle = 191,
		Force_Victory_Recheck = 192,
		Force_Carrier_Check = 193,

		Debug_Add_Unit = 200,
		Debug_Add_Item = 201,
		Debug_Add_Timestamp = 202,
		Debug_Remove_Timestamp = 203,
		Debug_Custom_LOG = 204,
		Debug_Player_Custom_LOG = 205,
		Debug_Game_Custom_LOG = 206,
		Debug_Add_Boat_Item = 207,
		Debug_Add_Train_Item = 208,
		Debug_Clear_AI_Log = 209,
		Debug_Research_Tech = 210,
    }
    /// <summary>
    /// The base getter and setter go through typeId. The shown subclasses override this with a
    /// constant getter and an empty setter.
    /// </summary>
    public virtual byte byteTypeId {
		get => (byte)typeId;
		set => typeId = (UserCommand.Type)value;
	}
    public int uid;

	protected int preparedEntityUIdOffset = 50000;
	protected static int preparedEntityUIdCounter = 0;
	protected static int preparedCommandUIdCounter = 0;
    /// <summary>
    /// Starts at Byte.MaxValue (255) until it is set.
    /// </summary>
    public byte playerId = Byte.MaxValue;
    public int preparedCommandUId;

	public int timestamp;
    public bool isReplay = false;
    public UserCommand.Type typeId;

	/// <summary>
	/// Raised by OnProcessed with the command itself as argument; nothing happens when there are no
	/// subscribers.
	/// </summary>
	public event Action<UserCommand> onProcessed;


	/// <summary>
	/// Each call takes the next value of a counter shared by all command types. After
	/// ResetPreparedCount the first prepared command gets 0 and the next gets 1.
	/// </summary>
	public virtual void Prepare()
	{
        preparedCommandUId = preparedCommandUIdCounter++;
    }

	public virtual void Unprepare()
	{

	}
	/// <summary>
	/// Base commands report failure. The shown subclasses return true when the command is applied
	/// and false when an entity they refer to no longer exists.
	/// </summary>
	public virtual bool Process()
    {
        return false;
    }
	public virtual void OnProcessed()
	{
		onProcessed?.Invoke(this);
	}
	/// <summary>
	/// Does nothing by default. SyncCheckUserCommand uses it to compare recorded state with the
	/// running game.
	/// </summary>
	public virtual void ProcessReplay()
    {
    }
    /// <summary>
    /// Returns null by default. UnengageMarketContractUserCommand returns its terminal's main base
    /// layer.
    /// </summary>
    public virtual FloorTileLayer GetFocusLayer()
    {
        return null;
    }
    /// <summary>
    /// Returns null when there is no current game, because the ?. operator stops the lookup.
    /// </summary>
    protected Player GetPlayer() => Game.instance?.playerManager.GetPlayerByGameId(this.playerId);
    /// <summary>
    /// Resets both static counters shared by all commands, so prepared ids restart from 0 for every
    /// command type.
    /// </summary>
    public static void ResetPreparedCount()
    {
		preparedEntityUIdCounter = 0;
        preparedCommandUIdCounter = 0;
	}
    public override string ToString()
    {
        // The placeholders are filled out of order. For example, uid 7, player 1, timestamp 300
        // and type Sync_Check give "[UserCommand[7,P:1] - [300] Sync_Check]". The type is taken
        // from byteTypeId, so a subclass's constant shows.
        return ReusableData.FormatString("[UserCommand[{2},P:{3}] - [{0}] {1}]", timestamp, (UserCommand.Type)byteTypeId, uid, playerId);
    }

    public byte[] GetSerialisation()
    {
        // Encodes into a 16384-byte scratch buffer, then copies only the bytes written, so the
        // returned array's length equals the encoded size.
        byte[] buffer = new byte[0x4000];

        var position = 0;

        position = DataEncoder.Encode(this, buffer, position);

        byte[] returnBuffer = new byte[position];
        Buffer.BlockCopy(buffer, 0, returnBuffer, 0, position);

        return returnBuffer;
    }

    /// <summary>
    /// Subclasses call this after writing their own fields, so these four come last in each
    /// command's bytes.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset)
    {
		offset = DataEncoder.Encode(uid, buffer, offset);
		offset = DataEncoder.Encode(timestamp, buffer, offset);
		offset = DataEncoder.Encode(playerId, buffer, offset);
		offset = DataEncoder.Encode(preparedCommandUId, buffer, offset);

		return offset;
    }
    public virtual int Deserialise(byte[] buffer, int offset)
    {
		// For two retired command types in data below version 995, an int and a list precede the
		// common fields. Both are read only to move the offset past them.
		if (typeId == UserCommand.Type.Zzz_Destroy_Path && CoreManager.instance.currentDeserialiseBundleVersion < 995)
		{
			int i;
			offset = DataEncoder.Decode(out i, buffer, offset);
			List<SeaConnection> j;
			offset = DataEncoder.DecodeList<SeaConnection>(out j, buffer, offset);
		}
		else if (typeId == UserCommand.Type.Zzz_Confirm_Modified_Train_Station_Stops && CoreManager.instance.currentDeserialiseBundleVersion < 995)
		{
			int i;
			offset = DataEncoder.Decode(out i, buffer, offset);
			List<TrackConnection> j;
			offset = DataEncoder.DecodeList<TrackConnection>(out j, buffer, offset);
		}

		// The common fields are read in the order Serialise writes them.
		offset = DataEncoder.Decode(out uid, buffer, offset);
		offset = DataEncoder.Decode(out timestamp, buffer, offset);
		offset = DataEncoder.Decode(out playerId, buffer, offset);

		// Data below version 1384 has no preparedCommandUId, so the field keeps its current value.
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1384)
		{
			offset = DataEncoder.Decode(out preparedCommandUId, buffer, offset);
		}

		return offset;
    }
}
