/*
 * Sets VRM's static accumulation flag to max mode whenever standard accumulation is turned off.
 */
using UnityEngine;
using VRM;

public class ToggleBlendShapeAccumulation : MonoBehaviour
{
    public void SetStandardAccumulation(bool v)
    {
        BlendShapeAccumulationConfig.useMaxAccumulation = !v;
    }
}
