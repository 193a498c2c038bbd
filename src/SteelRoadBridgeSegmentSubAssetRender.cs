/*
 * Steel bridge deck that, on top of the base deck handling, shows at most one support model per
 * segment in a sweeping pattern along the bridge and turns the support holder by sweep direction.
 * Each full chunk of 11 segments carries slots 5 down to 0 and back up to 5. Leftover segments are
 * split between the two ends, with any extra one at the far end, and get no support. The holder is
 * hidden while under construction.
 */
using UnityEngine;

public class SteelRoadBridgeSegmentSubAssetRender : RoadBridgeSegmentSubAssetRender
{
    public Transform supportHolderGrp;
    public GameObject[] supports;

    public override void Init(bool isTemp, int index, int segmentIndex, int dir, bool isEnd, int totalLength)
    {
        base.Init(isTemp, index, segmentIndex, dir, isEnd, totalLength);

        if (supportHolderGrp != null)
        {
            int supportIndex = -1;
            int enableDir = 0;

            // For example, with length 15 there is one full chunk and HALF is 2: segments 0 and 1
            // get no support, segments 2 to 12 get slots 5,4,3,2,1,0,1,2,3,4,5, and segments 13
            // and 14 get none. Lengths under 11 get no supports.
            int FULL_SEGMENT_CHUNK_COUNT = Mathf.FloorToInt(totalLength / 11f);
            int HALF_SEGMENT_CHUNK_COUNT = Mathf.FloorToInt((totalLength - (FULL_SEGMENT_CHUNK_COUNT * (10 + 1))) / 2f);

            int currentSlotIndex = 5;
            int currentDir = -1;

            for(int i = 0; i < totalLength; i++)
            {
                if(i < HALF_SEGMENT_CHUNK_COUNT)
                {
                    if(i == index)
                    {
                        break;
                    }
                    continue;
                }

                if(i == index)
                {
                    if (FULL_SEGMENT_CHUNK_COUNT == 0)
                    {
                        supportIndex = -1;
                    }
                    else
                    {
                        supportIndex = currentSlotIndex;
                        enableDir = currentDir;
                    }
                    break;
                }

                if(currentDir == 1)
                {
                    currentSlotIndex += 1;
                }
                else if(currentDir == -1)
                {
                    currentSlotIndex -= 1;
                }

               

                // Passing slot 5 on the way up ends a chunk; once FULL_SEGMENT_CHUNK_COUNT reaches
                // 0, the remaining segments get no support.
                if(currentSlotIndex > 5)
                {
                    currentSlotIndex = 5;
                    currentDir = -1;
                    FULL_SEGMENT_CHUNK_COUNT -= 1;
                }
                else if(currentSlotIndex < 0)
                {
                    currentDir = 1;
                    currentSlotIndex = 1;
                }
            }

            for (int i = 0; i < supports.Length; i++)
            {
                supports[i].SetActive(i == supportIndex);
            }

            // Descending slots, and segments without a support, face 90 degrees; ascending slots
            // face -90.
            supportHolderGrp.localRotation = Quaternion.Euler(new Vector3(0, (enableDir == 1) ? -90 : 90, 0));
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
