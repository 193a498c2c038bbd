/*
 * Drives a scripted intro camera from LateUpdate according to mode. In LANDING it keeps looking at
 * targetTfm while orbiting it around world up. In PULL_OUT, started by StartZoomOut, it backs away
 * along a curve for zoomLength seconds while its look point slerps to the new target. It then
 * clears the intro in the input and camera managers. NONE and CLOSE_UP do nothing per frame.
 */
using UnityEngine;

public class IntroSequencer : BaseMonoBehaviour {
  public enum Mode {NONE, LANDING, CLOSE_UP, PULL_OUT}

  public Transform targetTfm;
  float rotationAmount = 8;

  float zoomMultiplier = 0.04f;
  float zoomLength = 4;
  public AnimationCurve zoomCurve;

  Quaternion startRot;
  Quaternion endRot;

  float zoomStart;
  float zoomEnd;
  Vector3 startZoomTargetPos;
  Vector3 endZoomTargetPos;

  Mode mode = Mode.NONE;

  public void ChangeMode (Mode mode) {
    this.mode = mode;
  }

  public void InitiateRotation () {
    // Swings the camera 120 degrees around the target's vertical axis, keeping its distance.
    transform.RotateAround(targetTfm.position, Vector3.up, -120);
  }

  public void SetTarget (Transform tfm) {
    targetTfm = tfm;
    transform.LookAt(targetTfm);
  }

  public void StartZoomOut (Transform endTargetTfm) {
    startZoomTargetPos = targetTfm.position;
    endZoomTargetPos = endTargetTfm.position;
    
    // After this, targetTfm is the new target, so the backward drift below follows that target's
    // facing.
    targetTfm = endTargetTfm;
    mode = Mode.PULL_OUT;
    zoomStart = Time.time;
    zoomEnd = zoomStart + zoomLength;
  }

  void ClearMe () {
    InputManager.instance.ClearIntroSequence();
    CameraManager.instance.ClearIntroSequence(false);
  }

  void LateUpdate() {
    switch (mode) {
      case Mode.LANDING:
        transform.LookAt(targetTfm);
        // At 8 degrees per second, one full orbit takes 45 seconds.
        transform.RotateAround(targetTfm.position, Vector3.up, Time.deltaTime * rotationAmount);
        break;

      case Mode.PULL_OUT:
        // With a length of 4 seconds, 2 seconds in gives t = 0.5. The intro ends on the first
        // frame where t passes 1.
        float t = (Time.time - zoomStart) / (zoomEnd - zoomStart);
        float curveVal = zoomCurve.Evaluate(t);
        transform.Translate(-transform.forward * (curveVal * zoomMultiplier), Space.World);
        transform.Translate(Vector3.up * (curveVal * 0.012f), Space.World);
        transform.Translate(-targetTfm.forward * (curveVal * 0.01f), Space.World);
        transform.LookAt(Vector3.Slerp(startZoomTargetPos, endZoomTargetPos, t));
        if (t > 1) ClearMe();
        break;
    }
  }
}
