using UnityEngine;

/// <summary>
/// Common base of the game's own behaviours.
/// </summary>
public class BaseMonoBehaviour : MonoBehaviour
{
}
