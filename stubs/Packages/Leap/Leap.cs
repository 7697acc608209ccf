// Stand-in for the Leap Motion service and its Unity provider: one connected device showing two synthetic hands that move slowly in front of it.
using System.Collections.Generic;
using UnityEngine;

namespace Leap
{
    public class Hand
    {
        public int Id;
        public bool IsLeft;
        public float Confidence = 1f;
        /// <summary>Palm pose, in the device's space as the controller gives it, in world space in the provider's frame.</summary>
        public Vector3 PalmPosition;
        public Quaternion Rotation = Quaternion.identity;
    }

    public class Frame
    {
        public readonly List<Hand> Hands = new List<Hand>();
    }

    public class Controller
    {
        public enum PolicyFlag
        {
            POLICY_DEFAULT = 0, POLICY_BACKGROUND_FRAMES = 1 << 0, POLICY_IMAGES = 1 << 1,
            POLICY_OPTIMIZE_HMD = 1 << 2, POLICY_ALLOW_PAUSE_RESUME = 1 << 3, POLICY_MAP_POINTS = 1 << 7, POLICY_OPTIMIZE_SCREENTOP = 1 << 8
        }

        PolicyFlag policies;
        /// <summary>While on, the device shows its two synthetic hands; a test turns it off and fills <see cref="hands"/> itself.</summary>
        public bool synthetic = true;
        public readonly List<Hand> hands = new List<Hand>();

        public void SetPolicy(PolicyFlag policy) { policies |= policy; }
        public void ClearPolicy(PolicyFlag policy) { policies &= ~policy; }
        public bool IsPolicySet(PolicyFlag policy) { return policy == PolicyFlag.POLICY_DEFAULT ? policies == 0 : (policies & policy) == policy; }

        /// <summary>The newest frame, in device space (metres, y up from the device, z towards the user).</summary>
        public Frame Frame()
        {
            if (synthetic)
            {
                float t = Time.time * 0.5f;
                hands.Clear();
                hands.Add(new Hand { Id = 1, IsLeft = true, Confidence = 0.95f, PalmPosition = new Vector3(-0.12f + 0.03f * Mathf.Sin(t), 0.2f + 0.03f * Mathf.Cos(t), 0f) });
                hands.Add(new Hand { Id = 2, IsLeft = false, Confidence = 0.95f, PalmPosition = new Vector3(0.12f + 0.03f * Mathf.Sin(t), 0.2f - 0.03f * Mathf.Cos(t), 0f) });
            }
            var frame = new Frame();
            foreach (var h in hands)
                frame.Hands.Add(new Hand { Id = h.Id, IsLeft = h.IsLeft, Confidence = h.Confidence, PalmPosition = h.PalmPosition, Rotation = h.Rotation });
            return frame;
        }
    }
}

namespace Leap.Unity
{
    public static class TestHandFactory
    {
        public enum TestHandPose { HeadMountedA, HeadMountedB, DesktopModeA, ScreenTop }
    }

    /// <summary>Gives the device's hands in world space, placed by this object's transform.</summary>
    public class LeapServiceProvider : MonoBehaviour
    {
        public enum TrackingOptimizationMode { Desktop, Screentop, HMD }

        public TestHandFactory.TestHandPose editTimePose = TestHandFactory.TestHandPose.DesktopModeA;
        public TrackingOptimizationMode _trackingOptimization = TrackingOptimizationMode.Desktop;
        Controller controller;

        public Controller GetLeapController() { return controller ?? (controller = new Controller()); }

        public Frame CurrentFrame
        {
            get
            {
                var frame = GetLeapController().Frame();
                foreach (var h in frame.Hands)
                {
                    h.PalmPosition = transform.TransformPoint(h.PalmPosition);
                    h.Rotation = transform.rotation * h.Rotation;
                }
                return frame;
            }
        }
    }
}
