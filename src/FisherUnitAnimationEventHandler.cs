/*
 * Takes a pooled fish render and activates it under fishHolder, or returns it to the pool.
 * OnDestroy returns a fish that is still held.
 */
using UnityEngine;

public class FisherUnitAnimationEventHandler : BaseMonoBehaviour {
    public Transform fishHolder;
    private SingleFishRender singleFishRender;

    /// <summary>
    /// Each call takes a new render from the pool into the same field.
    /// </summary>
    public void OnCreateFish() {
        Debug.Log("OnCreateFish");
        singleFishRender = ResourceSingleton<AssetPoolManager>.Instance.Get<SingleFishRender>();
        singleFishRender.Activate(fishHolder, true);
    }

    private void OnDestroy() {
        if (singleFishRender != null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(singleFishRender);
        }
    }

    public void OnDestroyFish() {
        Debug.Log("OnDestroyFish");
        ResourceSingleton<AssetPoolManager>.Instance.ResetItem(singleFishRender);
        singleFishRender = null;
    }
}
