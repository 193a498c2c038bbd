using UnityEngine;

/// <summary>
/// Uses only the base building behaviour.
/// </summary>
public class WeaverRender : BuildingRender
{
}
