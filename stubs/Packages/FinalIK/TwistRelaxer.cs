// Stand-in for the FinalIK package's TwistRelaxer and TwistSolver: after the IK solve, a twist bone takes a share of the twist between its parent and children.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class TwistSolver
    {
        public Transform transform, parent;
        public Transform[] children = new Transform[0];
        [Range(0f, 1f)] public float weight = 1f;
        [Range(0f, 1f)] public float parentChildCrossfade = 0.5f;
        [Range(-180f, 180f)] public float twistAngleOffset;

        /// <summary>Turns the bone about its own axis (towards its first child) between the parent's and the children's twist.</summary>
        public void Relax()
        {
            if (weight <= 0f || transform == null || parent == null || children.Length == 0 || children[0] == null) return;
            Vector3 axis = (children[0].position - transform.position).normalized;
            if (axis == Vector3.zero) return;
            Vector3 self = Vector3.ProjectOnPlane(transform.rotation * Vector3.up, axis);
            float parentTwist = Vector3.SignedAngle(self, Vector3.ProjectOnPlane(parent.rotation * Vector3.up, axis), axis);
            float childTwist = Vector3.SignedAngle(self, Vector3.ProjectOnPlane(children[0].rotation * Vector3.up, axis), axis);
            float angle = Mathf.Lerp(parentTwist, childTwist, parentChildCrossfade) + twistAngleOffset;
            var childRotations = Array.ConvertAll(children, c => c != null ? c.rotation : Quaternion.identity);
            transform.rotation = Quaternion.AngleAxis(angle * weight, axis) * transform.rotation;
            for (int i = 0; i < children.Length; i++) if (children[i] != null) children[i].rotation = childRotations[i];
        }
    }

    public class TwistRelaxer : MonoBehaviour
    {
        public VRIK ik;
        public TwistSolver[] twistSolvers = new TwistSolver[0];
        bool hooked;

        public void Start()
        {
            if (hooked || ik == null) return;
            ik.solver.OnPostUpdate += Relax;
            hooked = true;
        }

        void Relax()
        {
            if (!enabled) return;
            foreach (var s in twistSolvers) s?.Relax();
        }
    }
}
