using UnityEngine;

/// <summary>
/// Head IK weighting for the receivers of other tracking apps; the VMC receiver only holds a
/// reference to it.
/// </summary>
public class HeadIKWeightController : MonoBehaviour
{
}
