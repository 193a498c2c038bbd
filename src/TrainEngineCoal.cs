/*
 * Coal engine variant that adds nothing to TrainEngine.
 */
using UnityEngine;

public class TrainEngineCoal : TrainEngine
{
}
