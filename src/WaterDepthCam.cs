/*
 * Makes this object's camera render a depth texture on Awake.
 */
using UnityEngine;

public class WaterDepthCam : BaseMonoBehaviour
{
    private void Awake()
    {
        base.GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }
}
