/*
 * Builds a scenario A tutorial that names SCENARIO_B as the scenario after it. The segments run
 * from an intro with the T5_Init start action, through road-building and residence-building
 * checks, to hideable closing steps. Each check is one objective whose requirements list defines
 * what the step waits for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial5 : TutorialCreator {
	[RuntimeInitializeOnLoadMethod]
	static void OnInit() {
	}

	public override TutorialBase Create() {
		// Unlike Tutorial2, the objectives here never set a dialogueId, so each keeps
		// GameObjective's default value.
		TutorialBase tutorial = new TutorialBase {
			scenarioId = ScenarioID.SCENARIO_A,
			nextScenarioId = ScenarioID.SCENARIO_B,
			segments = new List<TutorialSegment> {
				new TutorialSegment {
					// This segment sets an empty objectives list and T5_Init as its only start
					// action.
					dialogueId = TutorialDialogueID.T5_Intro,
					objectives = new List<GameObjective> { },
					startActions = new List<TutorialActionType> { TutorialActionType.T5_Init },
				},
				new TutorialSegment {
					dialogueId = TutorialDialogueID.T5_Build_Road1,
					objectives = new List<GameObjective> {
						new GameObjective {
							// The requirement is built with the parameterless constructor, so
							// every field keeps its default, as in the empty requirements of the
							// other tutorials.
							requirements = new List<Requirement> {
								new Requirement(),
							},
						},
					},
				},
				new TutorialSegment {
					dialogueId = TutorialDialogueID.T5_Build_Road2,
					objectives = new List<GameObjective> {
						new GameObjective {
							requirements = new List<Requirement> {
								new Requirement {
									// Road_Count sets only an amount of 3. targetId keeps its
									// default, because the count is not tied to one id.
									type = Requirement.Type.Road_Count,
									amount = 3,
								},
							},
						},
					},
					startActions = new List<TutorialActionType> { TutorialActionType.ShowBottomRightUI },
					advanceActions = new List<TutorialActionType> { TutorialActionType.ReturnToSelectMode },
					isAutoAdvance = true,
				},
				new TutorialSegment {
					dialogueId = TutorialDialogueID.T5_Build_Road2_Complete,
					objectives = new List<GameObjective> { },
				},
				new TutorialSegment {
					dialogueId = TutorialDialogueID.T5_Build_Residence,
					objectives = new List<GameObjective> {
						new GameObjective {
							// Lists two requirements in one objective: targetId 41 and targetId
							// 19, each checked with Has_Constructed_Buildings and amount 1.
							requirements = new List<Requirement> {
								new Requirement {
									type = Requirement.Type.Has_Constructed_Buildings,
									targetId = 41,
									amount = 1,
								},
								new Requirement {
									type = Requirement.Type.Has_Constructed_Buildings,
									targetId = 19,
									amount = 1,
								},
							},
						},
					},
					isAutoAdvance = true,
				},
				new TutorialSegment {
					dialogueId = TutorialDialogueID.T5_Build_Residence_Complete,
					objectives = new List<GameObjective> { },
				},
				new TutorialSegment {
					dialogueId = TutorialDialogueID.T5_Build_Residence_Complete2,
					objectives = new List<GameObjective> {
						new GameObjective {
							// This hideable segment has a default-valued requirement, and the
							// segment after it reuses the same dialogue id with no objectives.
							requirements = new List<Requirement> {
								new Requirement(),
							},
						},
					},
					isHideable = true,
				},
				new TutorialSegment {
					dialogueId = TutorialDialogueID.T5_Build_Residence_Complete2,
					objectives = new List<GameObjective> { },
					isHideable = true,
				},
			},
		};

		return tutorial;
	}
}
