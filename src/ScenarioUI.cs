using UnityEngine;

/// <summary>
/// The scenario overlay of the UI scene; UIManager hands it its instance on Awake.
/// </summary>
public class ScenarioUI : BaseMonoBehaviour
{
	public static ScenarioUI instance;
}
