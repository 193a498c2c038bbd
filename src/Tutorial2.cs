/*
 * Builds the scenario B tutorial as one nested data object and registers a creator for it when the
 * game loads. OnInit stores a Tutorial2 instance in TutorialManager2.tutorials under SCENARIO_B,
 * and Create then returns a newly built TutorialBase on each call. The definition names SCENARIO_C
 * as the scenario that follows and locks a fixed set of techs. It also hides a fixed set of
 * buildings and lists the segments in the order they play. Each segment pairs a dialogue id with
 * objectives, optional start and advance action lists, and flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds no state of its own, so the single registered instance can serve every lookup; all data
/// lives in the object Create returns.
/// </summary>
public class Tutorial2 : TutorialCreator
{
    /// <summary>
    /// Unity calls this static method by itself when the runtime loads, so registration needs no
    /// scene object and no explicit call.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // The key must match the scenarioId set in Create. Tutorial3 and Tutorial4 register under
        // SCENARIO_C and SCENARIO_D the same way, one creator per key.
        TutorialManager2.tutorials.Add(ScenarioID.SCENARIO_B, new Tutorial2());
    }

    /// <summary>
    /// Builds the whole definition with nested object initialisers and caches nothing, so changing
    /// the sets or lists of one returned object does not affect later calls.
    /// </summary>
    public override TutorialBase Create()
    {
        // Assigning lockedTechHash and hiddenBuildingsHash here replaces the sets that
        // TutorialBase's field initialisers create with custom comparers. These replacements use
        // HashSet's default equality comparer instead. Fields not named here, such as
        // visibleBuildingsHash, keep their initialised empty values.
        TutorialBase tutorial = new TutorialBase
        {
            scenarioId = ScenarioID.SCENARIO_B,
            nextScenarioId = ScenarioID.SCENARIO_C,

            lockedTechHash = new HashSet<TechID>() 
            {                
                TechID.BOAT_BUILDING_1,
                TechID.BOAT_BUILDING_2,
                TechID.STEAM_ENGINE_1,//engines stuff
                TechID.STEAM_ENGINE_2,
                TechID.CONSTRUCTION_3,
                TechID.GLASS_MAKING_1,
                TechID.SCAFFOLDING_2,
                TechID.SCAFFOLDING_3,
                TechID.CONSTRUCTION_INDUSTRIAL,
                TechID.BRICKWORK_1,
                TechID.LAND_ROUTES_BRICK,
                TechID.CONSTRUCTION_SPEED_2,
                TechID.CONSTRUCTION_SPEED_3,
                TechID.MINING_SPEED_3,
                TechID.COPPICING_3,                             
                TechID.AGRICULTURE_1,
                TechID.BREAD_MAKING_1,
                TechID.BEER_MAKING_1,
                TechID.PRINTING_1,// printing stuff
                TechID.PRINTING_2,
                TechID.PRINTING_1a,
                TechID.PRINTING_2a,
                TechID.ENGINEERING_1,
                TechID.ENGINEERING_2,
                TechID.RESEARCH_SPEED_2,
                TechID.RESEARCH_SPEED_3,                
                TechID.ARROWS_1,//unit stuff
                TechID.ARROWS_2,
                TechID.ARROWS_3,
                TechID.ARMOUR_1,
                TechID.ARMOUR_2,
                TechID.ARMOUR_3,
                TechID.REPAIR_1,
                TechID.REPAIR_2,
                TechID.REPAIR_3,
                TechID.CANNONBALL_DAMAGE_1,
                TechID.CANNONBALL_DAMAGE_2,
                TechID.CANNONBALL_DAMAGE_3,
                TechID.MINING_2,
                TechID.MINING_SPEED_2,
                TechID.COPPICING_2
            },

            hiddenBuildingsHash = new HashSet<BuildingID>()
            {
                BuildingID.Monument,
                BuildingID.Monument_Medium,
                BuildingID.Monument_Large,
                BuildingID.Space_Port,
                BuildingID.Small_Train_Station,

                BuildingID.Harbour,
                BuildingID.Boat_Yard,

                BuildingID.Cow_Farm,
                BuildingID.Wheat_Farm,
                BuildingID.Flour_Mill,
                BuildingID.Bakery,
                BuildingID.Brewery,
                BuildingID.Printing_Press,
                BuildingID.Paper_Mill,
                BuildingID.Tannery,
                BuildingID.Weaponsmith,
                BuildingID.Steel_Mill,
                BuildingID.Glassworks,
                BuildingID.Brickyard,
                BuildingID.Harbour_Large,
                BuildingID.Storehouse_Large,
                
                BuildingID.Cocoa_Farm,
                BuildingID.Chocolate_Factory,
            },

            segments = new List<TutorialSegment>
            {
                new TutorialSegment
                {
                    // This first segment sets no objectives list, unlike later dialogue-only
                    // segments that pass an empty one, so objectives keeps whatever
                    // TutorialSegment gives it by default; DisableBuildings is listed ahead of
                    // T2_Init.
                    dialogueId = TutorialDialogueID.T2_Welcome,
                    startActions = new List<TutorialActionType> { TutorialActionType.DisableBuildings, TutorialActionType.T2_Init }
                },
                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_BuildSheepFarm,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // The advance actions of this segment hold the Enable and Clear
                            // counterparts of the start list's DisableBuildings and
                            // SetHighlightBuildLocation. Edit the two lists as a pair. The focus
                            // point is (123, 131), facing EAST.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // Has_Buildings with targetId 21 and amount 1. Two segments
                                    // later, the same id and amount are checked with
                                    // Has_Constructed_Buildings, so a change to either check
                                    // should be made to both.
                                    type = Requirement.Type.Has_Buildings,
                                    targetId = 21,
                                    amount = 1,
                                },
                            }
                        }
                    },
                    focusCoords = new List<FloorIntVector2> { new FloorIntVector2(123, 131) },
                    focusRotation = FloorIntVector2.EAST,
                    startActions = new List<TutorialActionType> { TutorialActionType.DisableBuildings, TutorialActionType.AddSheepFarmToVisibleBuildingsHash, TutorialActionType.SetHighlightBuildLocation },
                    advanceActions = new List<TutorialActionType> { TutorialActionType.EnableAllBuildings, TutorialActionType.ClearHighlightBuildLocation, TutorialActionType.ReturnToSelectMode  },
                    isAutoAdvance = true,
                },
                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_ConnectSheepFarm,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // This requirement sets no fields, so it carries Requirement's default
                            // type, targetId and amount. What satisfies it depends on how that
                            // default type is evaluated. The same holds for the other empty
                            // requirements in this file.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {

                                },
                            }
                        }
                    },
                    isAutoAdvance = true,
                },
                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_BuildSheepFarm2,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // Every objective in this file uses _Empty as its dialogue id, so only
                            // the segments name distinct dialogues.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // This is the Has_Constructed_Buildings counterpart of the
                                    // earlier Has_Buildings check. It uses the same targetId 21
                                    // and amount 1.
                                    type = Requirement.Type.Has_Constructed_Buildings,
                                    targetId = 21,
                                    amount = 1,
                                },
                            }
                        }
                    },
                    isAutoAdvance = true,
                },
                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_CreateSheepFarmFields,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // The segment that follows has an empty objectives list and no
                            // isAutoAdvance. That pattern recurs through this file for segments
                            // that only carry dialogue.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // Keeps targetId 3 and amount 50 exactly as given. Unlike the
                                    // building checks, the amount here is not 1.
                                    type = Requirement.Type.Has_Sheep_Fields,
                                    targetId = 3,
                                    amount = 50,

                                },
                            }
                        }
                    },
                    isAutoAdvance = true,
                },

                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_CreateSheepFarmFields3_Updated,
                    objectives = new List<GameObjective>
                    {

                    },
                },

                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_SoloInstructionsB1,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // Starts with PromptMissionInfoButton and, unlike the checks above, is
                            // not marked isAutoAdvance. Its only requirement is the default-valued
                            // one.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {

                                },
                            }
                        }
                    },
                    startActions = new List<TutorialActionType> { TutorialActionType.PromptMissionInfoButton },
                },

                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_SoloInstructionsB2,
                    objectives = new List<GameObjective>
                    {

                    },
                },

                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_SoloInstructionsB3,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // Same shape as the mission-info step, but its start action is
                            // PromptAdvisorButton. The dialogue-only B2 segment sits between them.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {

                                },
                            }
                        }
                    },
                    startActions = new List<TutorialActionType> { TutorialActionType.PromptAdvisorButton },
                },
                 new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_SoloInstructionsB4,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // This is the only segment here marked both isHideable and
                            // isAutoAdvance. The segment after it lists ShowMainDialogue as its
                            // start action.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // Only type Tech_Researched and targetId 50 are set; amount
                                    // keeps Requirement's default value.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 50,
                                },
                            }
                        }
                    },
                    isHideable = true,
                    isAutoAdvance = true,
                },

                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_OnResearchComplete2a,
                    objectives = new List<GameObjective>
                    {

                    },
                    startActions = new List<TutorialActionType> { TutorialActionType.ShowMainDialogue },
                },

                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_OnResearchComplete2b,
                    objectives = new List<GameObjective>
                    {

                    },
                },
                 new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_OnResearchComplete2c,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            // Marked isHideable without isAutoAdvance, with the default-valued
                            // requirement as its one check. It is followed by the final hideable
                            // T2_TutorialComplete segment.
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {

                                },
                            }
                        }
                    },
                    isHideable = true
                },

                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T2_TutorialComplete,
                    objectives = new List<GameObjective>
                    {

                    },
                    isHideable = true,
                },
            },
        };

        

        // Returned without any further setup, so every change to this tutorial belongs in the
        // initialiser above.
        return tutorial;
    }
}
