using UnityEngine;

/// <summary>
/// Holds the clearance markers shown under a bridge while it is being placed; Clear hides every
/// marker under this holder.
/// </summary>
public class BridgeClearanceIndicatorRenderManager : BaseMonoBehaviour
{
    public void Clear()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }
}
