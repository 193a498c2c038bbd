using System.ComponentModel;

/// <summary>
/// Members count up from 0. Build_Large_Snowbots is 15, then Most_Cash_Money jumps to 20.
/// </summary>
public enum ScenarioVictoryID
{
    [Description("Conquest")]
    Domination,
    [Description("Construction")]
    Construct_Building,
    [Description("Item Hoarder")]	// Unused in Match Editor.
    zzz_Item_Horder,
    [Description("Item Exporter")]
    Export_Items,
    [Description("Total Faction Control")]
    Hold_Entity_In_Territory,
    [Description("Bank Balance")]
    Cash_Money_Balance,
    [Description("Happiness")]	// Unused in Match Editor.
    zzz_Happy_Residences,
    [Description("Knowledge")]
    Researched_Tech,
    [Description("Trader Reputation")]
    Trader_Reputation,
	[Description("Tutorial Complete")]	// Data View only. Enum added to allow for Tutorial save-games being detected.
	Tutorial_Complete,					// Also appears on Match Report.
	[Description("Build Boats")]
	Construct_Boat,
    [Description("Resource Storage")]
    Resource_Storage,
	[Description("Recover Crashed Colony Ship")]
	Recover_Crashed_Colony_Ship,
    [Description("Victory Points")]
    Victory_Points,
    [Description("Fulfil Supply Task")]
	Fulfil_Supply_Task,
	[Description("Build Large Snowbots")]
	Build_Large_Snowbots,
	[Description("Most Bank Balance")]
    Most_Cash_Money = 20,
    /// <summary>
    /// Most_Victory_Points follows as 21.
    /// </summary>
    [Description("Most Victory Points")]
    Most_Victory_Points,
    [Description("None")]
    None = 255
}
