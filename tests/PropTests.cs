using UnityEngine;
using Xunit;

namespace Tests
{
    public class PropTests
    {
        const string Base = "LeapTracking/TrackerBase";

        /// <summary>Presses the handle at (x, y), drags the mouse by (dx, dy) and lets go.</summary>
        static void Drag(SceneFixture s, string handle, float x, float y, float dx, float dy)
        {
            s.Run("mouse " + x + " " + y, "press " + handle);
            s.Run("mouse " + (x + dx) + " " + (y + dy));
            s.Run("button 0 up");
        }

        static Vector3 AtDepth1(float x, float y) { return Camera.main.ScreenToWorldPoint(new Vector3(x, y, 1f)); }

        [Fact]
        public void GizmoHandlesMoveAndTurnLeapTrackerWhichIsSaved()
        {
            using var s = new SceneFixture();
            var tracker = s.Find(Base).transform;
            var start = tracker.position;
            Drag(s, "LeapTracking/GizmoPos/X", 600, 300, 100, 0);
            Assert.Equal(start.x + (AtDepth1(700, 300) - AtDepth1(600, 300)).x, tracker.position.x, 4);
            Assert.Equal(start.y, tracker.position.y, 4);

            var ring = Camera.main.WorldToScreenPoint(tracker.position);
            Drag(s, "LeapTracking/GizmoRot/Y", ring.x, ring.y, 100, 0);
            var turned = tracker.rotation;
            Assert.Equal((AtDepth1(100, 0) - AtDepth1(0, 0)).magnitude * 100f, Quaternion.Angle(Quaternion.identity, turned), 2);
            Assert.True(Vector3.Angle(Vector3.forward, turned * Vector3.forward) > 1f && Mathf.Abs((turned * Vector3.up).y - 1f) < 1e-4f);
            s.Frames(100);
            Assert.Contains("LeapMotionOffsetX=" + tracker.localPosition.x.ToString(System.Globalization.CultureInfo.InvariantCulture), s.Settings);

            s.Restart();
            tracker = s.Find(Base).transform;
            Assert.True((tracker.position - new Vector3(start.x + (AtDepth1(700, 300) - AtDepth1(600, 300)).x, start.y, start.z)).magnitude < 1e-4f);
            Assert.True(Quaternion.Angle(turned, tracker.rotation) < 0.01f);
        }

        [Fact]
        public void GizmoMovesOnlyAlongItsAxis()
        {
            using var s = new SceneFixture();
            var tracker = s.Find(Base).transform;
            var start = tracker.position;
            Drag(s, "LeapTracking/GizmoPos/Y", 600, 300, 80, -60);
            var moved = tracker.position - start;
            Assert.Equal((AtDepth1(680, 240) - AtDepth1(600, 300)).y, moved.y, 4);
            Assert.Equal(0f, moved.x, 5);
            Assert.Equal(0f, moved.z, 5);
        }
    }
}
