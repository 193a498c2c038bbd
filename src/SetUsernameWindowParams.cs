/*
 * Carries the settings for opening SetUsernameWindow, including optional score submission for a
 * scenario time.
 */
using MiroRix.UI;
using UnityEngine;

public class SetUsernameWindowParams : WindowParams {
    public SetUsernameWindow.SourceType sourceType;
    public bool shouldSubmitScore;
    public ScenarioID scenarioId;
    public int newTime;
    
}
