/// <summary>
/// Scenario identifiers, grouped into explicit ranges: base scenarios 0 to 13, DLC1 30 to 33 and 40
/// to 41, co-op 50 to 52 and 60 to 61, and multiplayer 100 to 105 and 120 to 122. _RANDOM is pinned
/// at 252, and _UNASSIGNED, _WORK_IN_PROGRESS and _NO_SCENARIO follow implicitly as 253 to 255.
/// Inserting a member between them would shift those three numbers.
/// </summary>
public enum ScenarioID // This is serialised so cannot be altered.
{
    SCENARIO_A	= 0,
    SCENARIO_B	= 1,
    SCENARIO_C	= 2,
    SCENARIO_D	= 3,
    SCENARIO_E	= 4,
    SCENARIO_F	= 5,
    SCENARIO_G	= 6,
    SCENARIO_H	= 7,
    SCENARIO_I	= 8,
    SCENARIO_J	= 9,
    SCENARIO_K	= 10,
    SCENARIO_L	= 11,
    SCENARIO_M	= 12,
    SCENARIO_N	= 13,
    SCENARIO_DLC1_A		= 30,
    SCENARIO_DLC1_B		= 31,
    SCENARIO_DLC1_C		= 32,
    SCENARIO_DLC1_D		= 33,
    SCENARIO_DLC1_M_A	= 40,
    SCENARIO_DLC1_M_B	= 41,
    SCENARIO_MPCOOP1_A	= 50,
    SCENARIO_MPCOOP1_B	= 51,
    SCENARIO_MPCOOP1_C	= 52,
    SCENARIO_MPCOOP1_M_A	= 60,
    SCENARIO_MPCOOP1_M_B	= 61,
    SCENARIO_MP_A		= 100,
    SCENARIO_MP_B		= 101,
    SCENARIO_MP_C		= 102,
    SCENARIO_MP_D		= 103,
    SCENARIO_MP_E		= 104,
    SCENARIO_MP_F		= 105,
    SCENARIO_MP_DLC_A	= 120,
    SCENARIO_MP_DLC_B	= 121,
    SCENARIO_MP_DLC_C	= 122,
    _RANDOM = 252,
    _UNASSIGNED,
    _WORK_IN_PROGRESS,
    _NO_SCENARIO
}
