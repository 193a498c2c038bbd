/*
 * Iron bridge deck that, on top of the base deck handling, turns its support holder by segment
 * direction and shows at most one support model, chosen by segment index, while hiding the holder
 * during construction.
 */
using UnityEngine;

public class IronRoadBridgeSegmentSubAssetRender : RoadBridgeSegmentSubAssetRender
{
    public Transform supportHolderGrp;
    public GameObject[] supports;

    public override void Init(bool isTemp, int index, int segmentIndex, int dir, bool isEnd, int totalLength)
    {
        base.Init(isTemp, index, segmentIndex, dir, isEnd, totalLength);

        if (supportHolderGrp != null)
        {
            supportHolderGrp.localRotation = Quaternion.Euler(new Vector3(0, (dir == 1) ? 0 : 180, 0));
            for (int i = 0; i < supports.Length; i++)
            {
                // For example, segmentIndex 2 shows only supports[2], and an index outside the
                // array shows none.
                supports[i].SetActive(i == segmentIndex);
            }
        }
    }
    public override void SetState(bool isUnderConstruction)
    {
        base.SetState(isUnderConstruction);

        if (supportHolderGrp != null)
        {
            supportHolderGrp.gameObject.SetActive(!isUnderConstruction);
        }
    }
}
