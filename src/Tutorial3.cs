/*
 * Builds the short scenario C tutorial and registers its creator under SCENARIO_C at load, the
 * same way Tutorial2 registers scenario B. It has two hideable segments: a welcome step whose
 * single objective holds a default-valued requirement, then a dialogue-only T3_FakeEnd step. No
 * nextScenarioId is set, so the field stays at _NO_SCENARIO.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tutorial3 : TutorialCreator
{
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        TutorialManager2.tutorials.Add(ScenarioID.SCENARIO_C, new Tutorial3());
    }

    public override TutorialBase Create()
    {
        // Only scenarioId and segments are set here. Every other TutorialBase field keeps the
        // empty sets and lists that its field initialisers create.
        TutorialBase tutorial = new TutorialBase
        {
            scenarioId = ScenarioID.SCENARIO_C,            

            segments = new List<TutorialSegment>
            {
                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T3_Welcome,
                    objectives = new List<GameObjective>
                    {
                        new GameObjective
                        {
                            dialogueId = TutorialDialogueID._Empty,
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                   
                                },
                            }
                        },

                    },
                    isHideable = true,
                },

                 new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T3_FakeEnd,
                    objectives = new List<GameObjective>
                    {

                    },
                    isHideable = true,
                },

            },
        };

        return tutorial;
    }
}
