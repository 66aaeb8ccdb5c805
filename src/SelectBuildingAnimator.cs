/*
 * Moves a projector light across a building during the select animation. Initialize caches the
 * projector's transform and hides it; AnimationUpdate shows it and places it between the start and
 * end points; ProjectorOff hides it again. Every method does nothing when no projector is
 * assigned.
 */
using UnityEngine;
using System;

[Serializable]
public class SelectBuildingAnimator  {

    [SerializeField]
    private Transform startLightPoint;
    [SerializeField]
    private Transform endLightPoint;
    [SerializeField]
    private Projector projector;

    private Transform projectorTransform;


    public void Initialize() {
        if (projector == null) {
            return;
        }
        projectorTransform = projector.transform;
        projector.enabled = false;
    }

    public void AnimationUpdate(float normalizeTime) {
        if (projector == null) {
            return;
        }
        if (!projector.enabled) {
            projector.enabled = true;
        }
        // A normalizeTime of 0 puts the light at startLightPoint, 1 puts it at endLightPoint and
        // 0.5 puts it halfway; Vector3.Lerp clamps values outside 0..1. projectorTransform is set
        // only in Initialize, which must run first.
        projectorTransform.position = Vector3.Lerp(startLightPoint.position, endLightPoint.position, normalizeTime);
    }

    public void ProjectorOff() {
        if (projector != null) {
            projector.enabled = false;
        }
    }
}
