/*
 * Each frame eases this object toward twice its parent's local rotation, scaled by gaze strength
 * over five and smoothed by factor.
 */
using UnityEngine;
using OpenSee;

public class LookTargetOverdrive : MonoBehaviour
{
    public OpenSeeVRMDriver openSeeVRMDriver;
	public float factor = 0.3f;

	void Update()
    {
        transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Lerp(Quaternion.identity,
            transform.parent.localRotation * transform.parent.localRotation, openSeeVRMDriver.gazeStrength / 5f), factor);
    }
}
