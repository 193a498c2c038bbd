/*
 * Shows the badge for a scenario's type. Init records the type, turns on the image that matches it
 * and turns the others off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class MapTypeIconUI : BaseMonoBehaviour
{
    /* PROPERTIES */
    public ScenarioGame.Type scenarioGameType { get; private set; }

    /* SERIALIZABLE */
    public Image coreImg;
    public Image coreDLCImg;
    public Image workshopImg;
    public Image localImg;
    public Image frontierImg;
    public Image challengeImg;
    public Image sandboxImg;
    public Image randomImg;

    /* CUSTOM METHODS */
    public void Init(ScenarioGame.Type scenarioGameType)
    {
        this.scenarioGameType = scenarioGameType;

        // The three core variants share one image and the two DLC1 variants share another. The
        // conditions do not overlap, so at most one image is on, and a type not named here leaves
        // every image off.
        coreImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.Core
            || scenarioGameType == ScenarioGame.Type.Core_Multiplayer
            || scenarioGameType == ScenarioGame.Type.Core_Multiplayer_Coop1
            );

        coreDLCImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.Core_DLC1
            || scenarioGameType == ScenarioGame.Type.Core_Multiplayer_DLC1
            );

        workshopImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.Workshop);

        localImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.User);

        frontierImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.Frontier);

        challengeImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.Challenge);

        sandboxImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.Sandbox);

        randomImg.gameObject.SetActive(scenarioGameType == ScenarioGame.Type.Random);
    }
}
