using Leap;
using Leap.Unity;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// Bridge between the Leap hands and the body IK: moves the VRIK arm targets to the tracked hands and
/// blends the arms in and out.
/// </summary>
public class FinalIKOrionLeapHandController : MonoBehaviour
{
    public LeapServiceProvider provider;
    public VRIK vrIK;
    /// <summary>When set, smoothing happens in this transform's space, so the hands move with it at once.</summary>
    public Transform reference;
    public float confidenceThreshold = 0.85f;
    public bool swap;
    public float gracePeriod = 0.25f;
    public float lerpPeriodIn = 0.4f;
    public float lerpPeriodOut = 1.25f;
    public bool rangeLimit = true;
    public float maximumRange = 0.5f;
    public float smoothing = 0.5f;
    public bool applyMirror;
    public bool track;
    /// <summary>Frames to skip, e.g. after a model change.</summary>
    public int skip;

    class Side
    {
        public Transform target;
        public float weight, lost = float.MaxValue;
        public bool posed;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    readonly Side left = new Side(), right = new Side();

    /// <summary>Takes the current vrIK: hand targets on its arms, arms blended out.</summary>
    public void Initialize()
    {
        foreach (var side in new[] { left, right })
        {
            if (side.target == null)
            {
                side.target = new GameObject(side == left ? "LeftHandTarget" : "RightHandTarget").transform;
                side.target.SetParent(transform, false);
            }
            side.weight = 0f;
            side.posed = false;
            side.lost = float.MaxValue;
        }
        if (vrIK == null)
            return;
        vrIK.solver.leftArm.target = left.target;
        vrIK.solver.rightArm.target = right.target;
        Apply();
    }

    void Update()
    {
        if (skip > 0)
        {
            skip--;
            return;
        }
        if (vrIK == null || left.target == null)
            return;
        float dt = Time.deltaTime;
        left.lost += dt;
        right.lost += dt;
        if (track && provider != null)
        {
            foreach (Hand hand in provider.CurrentFrame.Hands)
            {
                if (hand.Confidence < confidenceThreshold)
                    continue;
                if (rangeLimit && (hand.PalmPosition - provider.transform.position).magnitude > maximumRange)
                    continue;
                bool isLeft = hand.IsLeft != swap;
                Vector3 position = reference != null ? reference.InverseTransformPoint(hand.PalmPosition) : hand.PalmPosition;
                Quaternion rotation = reference != null ? Quaternion.Inverse(reference.rotation) * hand.Rotation : hand.Rotation;
                if (applyMirror)
                {
                    // Mirrored across the reference's (or the world's) x axis, and given to the other arm.
                    isLeft = !isLeft;
                    position.x = -position.x;
                    rotation = new Quaternion(rotation.x, -rotation.y, -rotation.z, rotation.w);
                }
                Side side = isLeft ? left : right;
                float follow = side.posed ? 1f - Mathf.Clamp(smoothing, 0f, 0.99f) : 1f;
                side.position = Vector3.Lerp(side.position, position, follow);
                side.rotation = Quaternion.Slerp(side.rotation, rotation, follow);
                side.posed = true;
                side.lost = 0f;
            }
        }
        foreach (var side in new[] { left, right })
        {
            // A lost hand keeps its last pose for the grace period, then the arm blends out.
            bool shown = side.posed && side.lost <= gracePeriod;
            side.weight = Mathf.Clamp01(side.weight + (shown ? dt / lerpPeriodIn : -dt / lerpPeriodOut));
            if (side.weight <= 0f)
                side.posed = false;
            side.target.position = reference != null ? reference.TransformPoint(side.position) : side.position;
            side.target.rotation = reference != null ? reference.rotation * side.rotation : side.rotation;
        }
        Apply();
    }

    void Apply()
    {
        vrIK.solver.leftArm.positionWeight = vrIK.solver.leftArm.rotationWeight = left.weight;
        vrIK.solver.rightArm.positionWeight = vrIK.solver.rightArm.rotationWeight = right.weight;
    }
}
