/*
 * Plays named left or right wave clips on a legacy Animation and switches every listed bot face to
 * happy while waving. Ending a wave sets the faces back to default. Start records the body's and
 * head's local rotations as both original and target values.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitRenderWaveTrigger : BaseMonoBehaviour {
    public Animation anim;
    public List<BotFace> botFaces;

    public Transform headTfm;

    private float changeFactor = 1f;

    private Quaternion origRot;
    private Quaternion origHeadRot;
    private Quaternion targetRot;
    private Quaternion targetHeadRot;

    private bool isTracking;
    private float startTrackingTime;

    void Start() {
        origRot = targetRot = transform.localRotation;
        origHeadRot = targetHeadRot = headTfm.localRotation;
    }

    public void StartWave() {
    }

    void StartWaveLeft() {
        Debug.Log("StartWaveLeft");
        foreach (BotFace b in botFaces) {
            b.ChangeFace(BotFace.FaceType.HAPPY);
        }
        anim.Play("Carrier_Idle_01_Wave_Left");
    }

    void StartWaveRight() {
        Debug.Log("StratRight");
        foreach (BotFace b in botFaces) {
            b.ChangeFace(BotFace.FaceType.HAPPY);
        }
        anim.Play("Carrier_Idle_01_Wave_Right");
    }

    /// <summary>
    /// Only the faces are reset here; the wave clip is not stopped.
    /// </summary>
    void EndWave() {
        Debug.Log("EndWave");
        foreach (BotFace b in botFaces) {
            b.ChangeFace(BotFace.FaceType.DEFAULT);
        }
    }
}
