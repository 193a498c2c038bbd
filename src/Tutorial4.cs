/*
 * Builds the scenario D tutorial and registers its creator under SCENARIO_D at load, the same way
 * Tutorial3 does for scenario C. It holds two hideable segments: an intro whose single objective
 * has a default-valued requirement, then a dialogue-only step. That second step uses the
 * T3_FakeEnd dialogue id.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tutorial4 : TutorialCreator
{
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        TutorialManager2.tutorials.Add(ScenarioID.SCENARIO_D, new Tutorial4());
    }

    public override TutorialBase Create()
    {
        // No nextScenarioId is set, so it stays at _NO_SCENARIO. Locked techs and hidden buildings
        // keep their empty initialised sets.
        TutorialBase tutorial = new TutorialBase
        {
            scenarioId = ScenarioID.SCENARIO_D,

            segments = new List<TutorialSegment>
            {
                new TutorialSegment
                {
                    dialogueId = TutorialDialogueID.T4_Intro,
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
