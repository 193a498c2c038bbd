/*
 * Serializable record linking a TrackID to X, Z and rotation curves.
 */
using UnityEngine;

[System.Serializable]
public class TrackProgressReference {
    public TrackID trackTypeId;

    public AnimationCurve posXCrv;
    public AnimationCurve posZCrv;
    public AnimationCurve rotationCrv;
}
