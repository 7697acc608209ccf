/*
 * Builds move and turn handles for the tracker base of the LeapMotionSetup object and keeps them
 * on it. BuildGizmos reparents the setup's two gizmo roots under its tracking components, wires
 * their drag events to SetTrackerPosition and SetTrackerRotation, and adds one coloured handle per
 * axis to each root. LeapGizmoFollow then places the roots and their shared reference frame every
 * frame.
 */
using UnityEngine;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>Move and turn gizmos around the Leap tracker base: dragging a handle sets the Leap setup's tracker offset.</summary>
        static void BuildGizmos()
        {
            // The tag lets Camera.main return this camera; GameObject.Find sees only active
            // objects, so both lookups here need their objects present and active.
            GameObject.Find("CameraAnchor/MainCamera").tag = "MainCamera";
            var setup = GameObject.Find("LeapMotion").GetComponent<LeapMotionSetup>();
            var frame = new GameObject("GizmoFrame").transform;
            frame.SetParent(setup.trackingComponents, false);
            setup.gizmoPos.SetParent(setup.trackingComponents, false);
            setup.gizmoRot.SetParent(setup.trackingComponents, false);
            var move = setup.gizmoPos.gameObject.AddComponent<TranslateGizmoMain>();
            move.onTranslate = new TranslateGizmoMain.TranslateEvent();
            move.onTranslate.AddListener(setup.SetTrackerPosition);
            move.referenceTransform = frame;
            var turn = setup.gizmoRot.gameObject.AddComponent<RotateGizmoMain>();
            turn.onRotate = new RotateGizmoMain.RotateEvent();
            turn.onRotate.AddListener(setup.SetTrackerRotation);
            turn.referenceTransform = frame;
            // Handle up (arrows) and ring forward (rings) along X, Y and Z.
            var axes = new[] { Quaternion.Euler(0f, 0f, -90f), Quaternion.identity, Quaternion.Euler(90f, 0f, 0f) };
            var rings = new[] { Quaternion.Euler(0f, 90f, 0f), Quaternion.Euler(-90f, 0f, 0f), Quaternion.identity };
            var colors = new[] { Color.red, Color.green, Color.blue };
            var circle = new Mesh { vertices = new Vector3[24] };
            for (int i = 0; i < 24; i++) circle.vertices[i] = Quaternion.AngleAxis(i * 15f, Vector3.forward) * Vector3.right * 0.1f;
            circle.RecalculateBounds();
            for (int i = 0; i < 3; i++)
            {
                var name = "XYZ".Substring(i, 1);
                // The X arrow, for example, turns Vector3.up onto +X and sits at (0.1, 0, 0); the
                // Z ring's identity rotation leaves its forward on +Z.
                var arrow = GizmoHandle(name, setup.gizmoPos, colors[i], typeof(TranslateGizmo));
                arrow.localRotation = axes[i];
                arrow.localPosition = axes[i] * Vector3.up * 0.1f;
                var ring = GizmoHandle(name, setup.gizmoRot, colors[i], typeof(RotateGizmo));
                ring.localRotation = rings[i];
                ring.GetComponent<RotateGizmo>().rotationRatio = 100f;
                ring.GetComponent<MeshFilter>().sharedMesh = circle;
            }
            var follow = frame.gameObject.AddComponent<LeapGizmoFollow>();
            follow.setup = setup;
        }

        static Transform GizmoHandle(string name, Transform parent, Color color, System.Type gizmo)
        {
            var handle = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), gizmo).transform;
            handle.SetParent(parent, false);
            // Each handle gets its own material; Shader.Find finds only shaders included in the
            // build.
            handle.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Color")) { color = color };
            return handle;
        }
    }

    /// <summary>
    /// Keeps the Leap gizmos on the tracker base between drags, and their reference frame where the tracker offset
    /// counts from: the base's parent, moved by the mounting's fixed position.
    /// </summary>
    public class LeapGizmoFollow : MonoBehaviour
    {
        public LeapMotionSetup setup;

        void LateUpdate()
        {
            var b = setup.trackerBase;
            // Without a parent there is no frame to place, so nothing moves this frame.
            if (b.parent == null) return;
            // With localPosition (0.1, 0, 0.2) and trackerPosition (0.1, 0, 0), the frame lands at
            // (0, 0, 0.2) in the parent's space, turned like the parent.
            transform.SetPositionAndRotation(b.parent.TransformPoint(b.localPosition - setup.trackerPosition), b.parent.rotation);
            // The move root follows position only and keeps its own rotation, while the turn root
            // copies both.
            setup.gizmoPos.position = b.position;
            setup.gizmoRot.SetPositionAndRotation(b.position, b.rotation);
        }
    }
}
