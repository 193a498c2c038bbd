/*
 * Builds the full definition of the first scenario's tutorial and registers a creator for it when
 * the game starts. OnInit runs when Unity loads the runtime and stores a Tutorial1 instance under
 * SCENARIO_A in the shared TutorialManager2.tutorials registry. The TutorialBase itself is built
 * only when Create is called. Create sets which items, item categories and buildings are visible
 * at the start. It then builds an ordered list of TutorialSegment entries, each pairing a dialogue
 * with objectives, actions run when the segment starts and when it advances, and optional focus
 * data such as coordinates, rotations or resource types. Many actions come in pairs spread across
 * segments, such as disabling and later re-enabling a panel close or the build toggle, so the
 * order of the list carries state from one segment to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Declares no fields of its own. The only shared state it touches is the static
/// TutorialManager2.tutorials registry, and every Create call returns a newly allocated definition.
/// </summary>
public class Tutorial1 : TutorialCreator
{
    // Note: This should only be called once!
    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        // Unity runs methods marked with RuntimeInitializeOnLoadMethod without an instance, so
        // this static call is how the creator reaches the manager. The key is SCENARIO_A and the
        // value is the creator, not a built TutorialBase, so none of the segment lists below exist
        // until Create is called.
        TutorialManager2.tutorials.Add(ScenarioID.SCENARIO_A, new Tutorial1());
    }

    /// <summary>
    /// Builds everything from scratch on every call. All lists, sets and segments are allocated
    /// here, so a change a caller makes to one returned TutorialBase never shows up in another
    /// call's result. Nothing is read from game state: the coordinates, thresholds and ids below
    /// are all literals or enum values.
    /// </summary>
    public override TutorialBase Create()
    {
        // The scenarioId assigned next matches the SCENARIO_A key used in OnInit. If either one
        // changes alone, the registry key and the tutorial's own id will disagree.
        TutorialBase tutorial = new TutorialBase();
        tutorial.scenarioId = ScenarioID.SCENARIO_A;
        // Names the scenario that follows this one. SCENARIO_B appears nowhere else in this
        // method.
        tutorial.nextScenarioId = ScenarioID.SCENARIO_B;

        #region Visible Item Specs
        {
            // Contains four groups. Three select a single item through itemTypeId, and the last
            // selects a whole category through itemCategory. Each group sets only one of those two
            // fields.
            tutorial.visibleItemSpecGroups = new List<ItemSpecGroup>()
            {
                new ItemSpecGroup
                {
                    // ENERGY_L1 is used again later as focusItemTypeId in the second
                    // production-panel segment, so the item that segment focuses on is already on
                    // this visible list.
                    itemTypeId = ItemID.ENERGY_L1,
                },
                new ItemSpecGroup
                {
                    itemTypeId = ItemID.LOGS,
                },
                new ItemSpecGroup
                {
                    itemTypeId = ItemID.WATER,
                },
                new ItemSpecGroup
                {
                    itemCategory = Item.Category.FOOD_SIMPLE,
                },
            };
        }
        #endregion

        #region Visible Item Categories
        {
            // The set is built with ItemCategoryComparer rather than the default enum equality, so
            // Contains and Add on it go through that comparer. FOOD_SIMPLE appears both here and
            // as the category group in the item specs above. ENERGY and CONSTRUCTION appear only
            // here.
            tutorial.visibleItemCategoriesHash = new HashSet<Item.Category>(new ItemCategoryComparer())
            {
                Item.Category.ENERGY,
                Item.Category.FOOD_SIMPLE,
                Item.Category.CONSTRUCTION,
            };
        }
        #endregion

        #region Visible Buildings
        {
            // Starts with only the lumberjack hut. Later segments run Add…ToVisibleBuildingsHash
            // start actions for the path, residence, well, fishing hut, watchtower, forestry and
            // resource collector. The LumberjackHut segment also issues
            // AddLumberjackToVisibleBuildingsHash; if that action adds to this same set, adding an
            // element a HashSet already holds leaves the set unchanged.
            tutorial.visibleBuildingsHash = new HashSet<BuildingID>
            {
                BuildingID.Lumberjack_Hut,
            };
        }
        #endregion

        // Segments are written in sequence and grouped into regions. Any field a segment leaves
        // unset keeps TutorialSegment's default, so only the segments that set isAutoAdvance or
        // isSkippable to true carry those flags. Many segments switch a tool, filter or highlight
        // on in startActions and a later advanceActions list switches it back. Moving, removing or
        // inserting a segment can therefore leave such a switch on or off for every segment after
        // it.
        tutorial.segments = new List<TutorialSegment>()
        {
            #region Intro
            new TutorialSegment
            {
                // The opening segment hides all UI and disables entity selection before any
                // dialogue task. Later segments bring parts of the UI back one at a time:
                // ShowRemindersUI when the keyboard segment advances, ShowBottomLeftUI for
                // storage, and ShowBottomRightUI for building. This segment and the next have
                // empty objective lists and no flags set.
                dialogueId=TutorialDialogueID.T1_Intro1,
                objectives=new List<GameObjective>(),
                startActions=new List<TutorialActionType>()
                {
                    TutorialActionType.T1_Init,
                    TutorialActionType.HideAllUI,
                    TutorialActionType.DisableEntitySelection,
                    TutorialActionType.T1_MoveTopCentreToBottom,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_Intro2,
                objectives = new List<GameObjective>(),
            },
            #endregion

            #region KeyboardControls
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_KeyboardControls,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Each objective in the keyboard and mouse segments has its own task
                        // dialogue id, unlike the later objectives that use _Empty. Each objective
                        // holds one requirement built with the parameterless constructor, with no
                        // fields set. This segment is skippable, and ShowRemindersUI runs only
                        // when it advances.
                        dialogueId = TutorialDialogueID.T1_KeyboardControls_TaskPan,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                    new GameObjective
                    {
                        dialogueId = TutorialDialogueID.T1_KeyboardControls_TaskRotate,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ShowRemindersUI,
                },
                isSkippable = true,
            },
            #endregion

            #region MouseControls
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_MouseControls,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Has three objectives, for pan, zoom and tilt, each with its own task
                        // dialogue. Like the keyboard segment it is skippable, but it has no
                        // advance actions.
                        dialogueId = TutorialDialogueID.T1_MouseControls_TaskPan,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                    new GameObjective
                    {
                        dialogueId = TutorialDialogueID.T1_MouseControls_TaskZoom,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                    new GameObjective
                    {
                        dialogueId = TutorialDialogueID.T1_MouseControls_TaskTilt,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                isSkippable = true,
            },
            #endregion

            #region ResourceStorage
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ResourceStorage,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // DisableResourcePanelClose runs when this segment starts. It is undone
                        // only by EnableResourcePanelClose in the ResourceCloseOverview start
                        // actions three segments later, so the panel cannot be closed during the
                        // storage and overview explanations in between. ShowBottomLeftUI comes
                        // first in the list, before the global storage icon is prompted.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ShowBottomLeftUI,
                    TutorialActionType.PromptGlobalStorageIcon,
                    TutorialActionType.DisableResourcePanelClose,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ResourceStorage2,
                objectives = new List<GameObjective>()
                {

                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ResourceClickOverview,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Prompts the overview button when it starts. Its single objective uses
                        // _Empty and holds a requirement with no fields. The segment is flagged to
                        // auto-advance, while the ResourceOverview segment after it has no
                        // objectives and no flag.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.PromptResourceOverviewButton,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ResourceOverview,
                objectives = new List<GameObjective>()
                {
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ResourceCloseOverview,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Re-enables panel close when this segment starts, which ends the lock set
                        // in ResourceStorage. CloseItemInfoPanel runs on advance, so the info
                        // panel is shut before the LumberjackHut region begins.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnableResourcePanelClose,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.CloseItemInfoPanel,
                },
                isAutoAdvance = true,
            },
            #endregion

            #region LumberjackHut
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildLumberjackHut,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // This objective sets no dialogueId at all, unlike the objectives that use
                        // _Empty, so it keeps GameObjective's default for that field. The segment
                        // is not flagged to auto-advance.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // Matches a building by the literal targetId 19 rather than an
                                // enum cast, and one such building is enough. ShowBottomRightUI in
                                // this segment's start actions is issued again later, at the start
                                // of RoadToLumberjackHut1.
                                type = Requirement.Type.Has_Buildings,
                                targetId = 19,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ShowBottomRightUI,
                    TutorialActionType.AddLumberjackToVisibleBuildingsHash
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainConstructionPanel,
                objectives = new List<GameObjective>()
                {
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.HideEntityInfoPanel,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.HideConstructionBlackoutDialogue,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_PlaceLumberjackHut,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // A placement segment. SetHighlightBuildLocation on start pairs with
                        // ClearHighlightBuildLocation on advance. The location shown is the single
                        // focusCoords entry (121, 119) with DEFAULT_ROTATION. The advance list
                        // also returns to select mode, enables the item-info consumption menu and
                        // disables the build toggle.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // Uses the literal targetId 3 with amount 1. This literal differs
                                // from the 19 required in the previous segment.
                                type = Requirement.Type.Has_Buildings,
                                targetId = 3,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.SetHighlightBuildLocation,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ClearHighlightBuildLocation,
                    TutorialActionType.ReturnToSelectMode,
                    TutorialActionType.EnableItemInfoConsumptionMenu,
                    TutorialActionType.DisableBuildingToggle,
                },
                focusCoords = new List<FloorIntVector2>()
                {
                    new FloorIntVector2(121, 119),
                },
                focusRotation = FloorIntVector2.DEFAULT_ROTATION,
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainEntityConstruction,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // The build toggle, turned off when the placement segment advanced, stays
                        // off through this segment and the panel explanation after it.
                        // RoadToLumberjackHut1 turns it back on. HideEntityInfoPanel runs on start
                        // here, as it did in ExplainConstructionPanel.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.HideEntityInfoPanel,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainEntityConstructionPanel,
                objectives = new List<GameObjective>()
                {
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.HideEntityPanelBlackoutDialogue,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_RoadToLumberjackHut1,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // The start actions show the UI, prompt the build button, make paths
                        // visible and enable the build toggle. They then call DisableBuildings and
                        // DisablePaths, so the toggle is on while both buildings and paths are
                        // switched off. EnableRoads comes only in the next segment. This segment's
                        // requirement has no fields and the segment is not flagged to
                        // auto-advance.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ShowBottomRightUI,
                    TutorialActionType.PromptBuildButton,
                    TutorialActionType.AddPathToVisibleBuildingsHash,
                    TutorialActionType.EnableBuildingToggle,
                    TutorialActionType.DisableBuildings,
                    TutorialActionType.DisablePaths,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_RoadToLumberjackHut2,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // SetFilteredRoadCoords runs after EnableRoads, using focusStartCoord
                        // (125, 116) and focusEndCoord (125, 119) as the span. Both points share
                        // the first component 125 and cover 116 to 119 in the second, four tiles
                        // inclusive.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // Asks for a road count of 2. The next two road segments ask for 3
                                // and then 4 under the same requirement type, so each later
                                // segment needs a higher count than the one before it.
                                type = Requirement.Type.Road_Count,
                                amount = 2,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnableRoads,
                    TutorialActionType.SetFilteredRoadCoords,
                },
                focusStartCoord = new FloorIntVector2(125, 116),
                focusEndCoord = new FloorIntVector2(125, 119),
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_RoadToLumberjackHut3,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // This span runs from (125, 119), where the previous span ended, to (121,
                        // 119), the lumberjack hut's focus coordinate, so the two spans meet at
                        // (125, 119). SetFilteredRoadCoords is the only start action here because
                        // roads were already enabled by the previous segment.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // The threshold 3 is one above the previous segment's 2. On
                                // advance, DisableLandRoutes and then ReturnToSelectMode end road
                                // building before the objective-free RoadToLumberjackHut4
                                // dialogue.
                                type = Requirement.Type.Road_Count,
                                amount = 3,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.SetFilteredRoadCoords,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableLandRoutes,
                    TutorialActionType.ReturnToSelectMode,
                },
                focusStartCoord = new FloorIntVector2(125, 119),
                focusEndCoord = new FloorIntVector2(121, 119),
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_RoadToLumberjackHut4,
                objectives = new List<GameObjective>()
                {
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_WaitForLumberjackHutComplete,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Waits for construction rather than placement. It uses
                        // Has_Constructed_Buildings with the Lumberjack_Hut enum, whereas the
                        // placement step used Has_Buildings with literal ids.
                        // DisableBuildingToggle on start keeps the toggle off during the wait.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // targetId takes the enum's integer value through the cast. With
                                // amount 1, a single completed hut meets the requirement.
                                type = Requirement.Type.Has_Constructed_Buildings,
                                targetId = (int)BuildingID.Lumberjack_Hut,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableBuildingToggle,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_LumberjackHutConstructionComplete,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // An auto-advance segment whose only objective has no dialogue id and
                        // holds one requirement with no fields set.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_LumberjackHutWaitForBot,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // T1_PromptLumberjackBuilding on start pairs with T1_ClearInWorldPrompt on
                        // advance. The same clear action later follows
                        // T1_PromptStoneNaturalResource in ClickStoneDeposit. HideEntityInfoPanel
                        // runs before the prompt, and the segment is not flagged to auto-advance.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.HideEntityInfoPanel,
                    TutorialActionType.T1_PromptLumberjackBuilding,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.T1_ClearInWorldPrompt,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainEntityProductionPanel1,
                objectives = new List<GameObjective>()
                {
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.T1_JumpToEntityPanelProductionTab,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainEntityProductionPanel2,
                objectives = new List<GameObjective>()
                {
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.HideEntityPanelBlackoutDialogue,
                },
                focusItemTypeId = ItemID.ENERGY_L1,
            },
            #endregion

            #region Residence
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildResidence0,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Turns the build toggle back on; it has been off since
                        // WaitForLumberjackHutComplete. It then makes residences visible and hides
                        // the entity panel before the residence dialogue starts.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnableBuildingToggle,
                    TutorialActionType.AddResidenceToVisibleBuildingsHash,
                    TutorialActionType.HideEntityInfoPanel,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainResidenceConstructionPanel,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // HideConstructionBlackoutDialogue on advance repeats what
                        // ExplainConstructionPanel did for the hut. This segment carries an _Empty
                        // objective, whereas that earlier one had none.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.HideConstructionBlackoutDialogue,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_PlaceResidence,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Residence placement uses the same highlight start/clear pair as the hut,
                        // with focus (125, 121) and rotation EAST. Unlike the hut's advance list,
                        // this one leaves the build toggle untouched.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // Uses the literal targetId 41 with amount 1.
                                type = Requirement.Type.Has_Buildings,
                                targetId = 41,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.SetHighlightBuildLocation,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ClearHighlightBuildLocation,
                    TutorialActionType.ReturnToSelectMode,
                },
                focusCoords = new List<FloorIntVector2>()
                {
                    new FloorIntVector2(125, 121),
                },
                focusRotation = FloorIntVector2.EAST,
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ConnectResidence,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // EnableRoads runs before SetFilteredRoadCoords, in the same order as the
                        // earlier road segments, and DisableBuildings follows. The span (125, 119)
                        // to (125, 123) shares the first component 125 with the first road span.
                        // Its range 119 to 123 includes 121, the second component of the
                        // residence's focus coordinate.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // The threshold 4 continues the 2 and 3 sequence from the
                                // lumberjack road segments.
                                type = Requirement.Type.Road_Count,
                                amount = 4,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnableRoads,
                    TutorialActionType.SetFilteredRoadCoords,
                    TutorialActionType.DisableBuildings,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableLandRoutes,
                    TutorialActionType.ReturnToSelectMode,
                },
                focusStartCoord = new FloorIntVector2(125, 119),
                focusEndCoord = new FloorIntVector2(125, 123),
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_SpeedControls,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // EnableGameSpeed runs on start. There are three task objectives with
                        // their own dialogue ids, each holding a requirement with no fields. Like
                        // the keyboard and mouse segments, this one is skippable and not flagged
                        // to auto-advance.
                        dialogueId = TutorialDialogueID.T1_SpeedControls_TaskButtons,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        },

                    },
                    new GameObjective
                    {
                        dialogueId = TutorialDialogueID.T1_SpeedControls_TaskSpeedUpDown,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        },
                    },
                    new GameObjective
                    {
                        dialogueId = TutorialDialogueID.T1_SpeedControls_TaskPause,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnableGameSpeed,
                },
                isSkippable = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_WaitForResidenceConstruction,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // DisableBuildingToggle switches the toggle off again while the residence
                        // is built. BuildWell turns it back on two segments later.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // Asks for one completed residence. The More Residences segment
                                // later asks for 3 under the same type and target.
                                type = Requirement.Type.Has_Constructed_Buildings,
                                targetId = (int)BuildingID.Residence,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableBuildingToggle,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_WaitForResidenceConstruction2,
                objectives = new List<GameObjective>()
                {
                },
            },
            #endregion

            #region Well
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildWell,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // The start actions enable the toggle, call DisableLandRoutes, set the
                        // placement highlight and make wells visible. Unlike the hut and residence
                        // placement requirements, the well's targetId comes from the BuildingID
                        // enum rather than a literal.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // Amount 1. The focus is (127, 121) with rotation SOUTH, and the
                                // advance actions clear the highlight and return to select mode.
                                type = Requirement.Type.Has_Buildings,
                                targetId = (int)BuildingID.Well,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnableBuildingToggle,
                    TutorialActionType.DisableLandRoutes,
                    TutorialActionType.SetHighlightBuildLocation,
                    TutorialActionType.AddWellToVisibleBuildingsHash,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ClearHighlightBuildLocation,
                    TutorialActionType.ReturnToSelectMode,
                },
                focusCoords = new List<FloorIntVector2>()
                {
                    new FloorIntVector2(127, 121),
                },
                focusRotation = FloorIntVector2.SOUTH,
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainPaths,
                objectives = new List<GameObjective>()
                {
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableBuildings,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildPath,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Gives two focusCoords instead of a start and end pair. They are (127,
                        // 121), the well's location, and (125, 121), the residence's location, and
                        // SetFilteredPathCoords runs after EnablePaths. On advance, land routes
                        // and the build toggle are disabled before returning to select mode. The
                        // requirement has no fields.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                focusCoords = new List<FloorIntVector2>()
                {
                    new FloorIntVector2(127, 121),
                    new FloorIntVector2(125, 121),
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnablePaths,
                    TutorialActionType.EnableBuildingToggle,
                    TutorialActionType.SetFilteredPathCoords,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableLandRoutes,
                    TutorialActionType.DisableBuildingToggle,
                    TutorialActionType.ReturnToSelectMode,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildPathComplete,
                objectives = new List<GameObjective>()
                {
                },
            },
            #endregion

            #region Fishing Hut
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ExplainFood,
                objectives = new List<GameObjective>()
                {
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildFishingHut,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // ExplainFood before this segment has no objectives. This segment
                        // re-enables the toggle and makes fishing huts visible, but sets no
                        // highlight and no focus; those come in the next segment.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.EnableBuildingToggle,
                    TutorialActionType.AddFishingHutToVisibleBuildingsHash,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_PlaceFishingHut,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Sets the highlight on start but does not clear it on advance.
                        // ClearHighlightBuildLocation runs only when ConnectFishingHut advances,
                        // so the highlight stays on through the path-connection step.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // Uses the literal targetId 38 with amount 1. The focus is (127,
                                // 117) with rotation WEST, and this is the only segment in the
                                // list that sets isFocusFlipped.
                                type = Requirement.Type.Has_Buildings,
                                targetId = 38,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.SetHighlightBuildLocation,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ReturnToSelectMode,
                },
                focusCoords = new List<FloorIntVector2>()
                {
                    new FloorIntVector2(127, 117),
                },
                focusRotation = FloorIntVector2.WEST,
                isFocusFlipped = true,
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ConnectFishingHut,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // The path endpoints are (127, 117), the fishing hut's location, and (125,
                        // 117). The second lies at first component 125, inside the 116 to 119
                        // range of the first road span. The advance actions disable land routes,
                        // return to select mode and clear the highlight left on by
                        // PlaceFishingHut.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableBuildings,
                    TutorialActionType.EnablePaths,
                    TutorialActionType.SetFilteredPathCoords,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableLandRoutes,
                    TutorialActionType.ReturnToSelectMode,
                    TutorialActionType.ClearHighlightBuildLocation,
                },
                focusCoords = new List<FloorIntVector2>()
                {
                    new FloorIntVector2(127, 117),
                    new FloorIntVector2(125, 117),
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_WaitForFishingHutConstruction,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Waits for one completed Fishing_Hut. The toggle is disabled on start and
                        // stays disabled until BuildWatchtower's start actions enable it.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                type = Requirement.Type.Has_Constructed_Buildings,
                                targetId = (int)BuildingID.Fishing_Hut,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.DisableBuildingToggle,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_WatchFirstFish,
                objectives = new List<GameObjective>()
                {
                },
            },
            #endregion

            #region Stone Deposit
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ClickStoneDeposit,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Focuses on a natural resource type rather than a coordinate or item. The
                        // in-world prompt set on start is cleared on advance by
                        // T1_ClearInWorldPrompt, the same action the lumberjack prompt used.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.T1_PromptStoneNaturalResource,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.T1_ClearInWorldPrompt,
                },
                focusNaturalResourceTypeId = NaturalResourceID.STONE,
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_StoneDepositInfo,
                objectives = new List<GameObjective>()
                {
                },
            },
            #endregion

            #region Watchtower
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildWatchtower,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // minCoord (90, 118) and maxCoord (118, 140) give the box passed on by
                        // SetFilteredMinMaxBuildCoord, and ClearFilteredMinMaxBuildCoord removes
                        // it on advance. The first component goes no higher than 118, below the
                        // 121 to 127 used by every earlier focus coordinate. The start actions
                        // also enable all buildings and land routes and clear the road and path
                        // coordinate filters that earlier segments set.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                minCoord = new FloorIntVector2(90, 118),
                maxCoord = new FloorIntVector2(118, 140),
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.SetFilteredMinMaxBuildCoord,
                    TutorialActionType.AddWatchtowerToVisibleBuildingsHash,
                    TutorialActionType.EnableBuildingToggle,
                    TutorialActionType.EnableAllBuildings,
                    TutorialActionType.EnableLandRoutes,
                    TutorialActionType.ClearFilteredRoadAndPathCoords,
                },
                advanceActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ClearFilteredMinMaxBuildCoord,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ConnectWatchtower,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // ToggleHotkeysOn and EnableDestroyMode run on start. There are no advance
                        // actions, and no later segment in this list switches either one off.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.ToggleHotkeysOn,
                    TutorialActionType.EnableDestroyMode,
                },
                isAutoAdvance = true,
            },
            #endregion
             
            #region Forestry
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildForestry,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Asks directly for one completed Forestry. There is no separate
                        // placement, connection or wait segment as the earlier buildings had.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                type = Requirement.Type.Has_Constructed_Buildings,
                                targetId = (int)BuildingID.Forestry,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.AddForestryToVisibleBuildingsHash,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ForestryPlantTrees,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // This objective carries a named task dialogue instead of _Empty, which
                        // makes it the only task-dialogue objective outside the control segments.
                        dialogueId = TutorialDialogueID.T1_ForestryAllocateTiles_TaskAllocate,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // 10 is the only tile count in the tutorial. The segment
                                // auto-advances, and ForestryPlantTreesComplete follows with no
                                // objectives.
                                type = Requirement.Type.Has_Forestry_Tiles,
                                amount = 10,
                            },
                        }
                    },
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_ForestryPlantTreesComplete,
                objectives = new List<GameObjective>()
                {
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_WaitWatchtowerComplete,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Its only requirement has no fields and names no building type. The
                        // segment is flagged to auto-advance.
                        dialogueId = TutorialDialogueID._Empty,
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
                isAutoAdvance = true,
            },
            #endregion

            #region SurfaceMine
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildSurfaceMine,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // AddResourceCollectorToVisibleBuildingsHash runs on start. The objective
                        // sets no dialogue id, and the requirement names Surface_Mine by enum.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                // With amount 1, one completed Surface_Mine advances the segment.
                                type = Requirement.Type.Has_Constructed_Buildings,
                                targetId = (int)BuildingID.Surface_Mine,
                                amount = 1,
                            },
                        }
                    },
                },
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.AddResourceCollectorToVisibleBuildingsHash,
                },
                isAutoAdvance = true,
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_SurfaceMineComplete,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Holds one requirement with no fields. Unlike the mine segment before it,
                        // this segment is not flagged to auto-advance.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            (

                            ),
                        }
                    },
                },
            },
            #endregion

            #region More Residences
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildMoreResidences,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Asks for 3 completed residences, above the 1 asked in
                        // WaitForResidenceConstruction under the same type and target. This
                        // segment makes no building visible, so it relies on the residence already
                        // added to the visible set earlier.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                type = Requirement.Type.Has_Constructed_Buildings,
                                targetId = (int)BuildingID.Residence,
                                amount = 3,
                            },
                        }
                    },
                },
                isAutoAdvance = true,
            },
            #endregion

            #region More Fishing Hut
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_BuildAnotherFishingHut,
                objectives = new List<GameObjective>()
                {
                    new GameObjective
                    {
                        // Asks for 2 completed fishing huts, above the 1 from
                        // WaitForFishingHutConstruction. Like the residence segment before it, it
                        // has no start actions.
                        requirements = new List<Requirement>()
                        {
                            new Requirement
                            {
                                type = Requirement.Type.Has_Constructed_Buildings,
                                targetId = (int)BuildingID.Fishing_Hut,
                                amount = 2,
                            },
                        }
                    },
                },
                isAutoAdvance = true,
            },
            #endregion
            
            #region End
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_TutorialComplete,
                objectives = new List<GameObjective>(),
                startActions = new List<TutorialActionType>()
                {
                    TutorialActionType.T1_CompleteTutorial,
                },
            },
            new TutorialSegment
            {
                dialogueId=TutorialDialogueID.T1_TutorialComplete2,
                objectives = new List<GameObjective>(),
            },
            #endregion
        };

        // Returns the fully populated definition. Nothing is cached, so each call repeats every
        // allocation above.
        return tutorial;
    }
}
