/*
 * Sets the IK target's drift-back flag and saves the value the target then holds under the Drift
 * key.
 */
using UnityEngine;

public class ToggleDrift : MonoBehaviour
{
    public OpenSee.OpenSeeIKTarget openSeeIKTarget;

    public void SetDriftBack(bool driftBack)
    {
        openSeeIKTarget.driftBack = driftBack;
        VSFConfig.SetConfig("Drift", openSeeIKTarget.driftBack);
    }
}
