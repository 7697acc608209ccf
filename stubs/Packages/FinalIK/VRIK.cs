// Stand-in for the FinalIK package's VRIK: bones found through the Animator; the head turns to its target, two-bone arms reach their targets.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : MonoBehaviour
    {
        [Serializable]
        public class References
        {
            public Transform root, pelvis, spine, chest, neck, head;
            public Transform leftUpperArm, leftForearm, leftHand, rightUpperArm, rightForearm, rightHand;
            public Transform leftThigh, leftCalf, leftFoot, rightThigh, rightCalf, rightFoot;
            public bool isFilled { get { return head != null && leftHand != null && rightHand != null; } }
        }

        public References references = new References();
        public IKSolverVR solver = new IKSolverVR();

        /// <summary>Fills the references from the humanoid bone map of the character's Animator.</summary>
        public void AutoDetectReferences()
        {
            var animator = GetComponent<Animator>() ?? GetComponentInChildren<Animator>();
            if (animator == null) return;
            Func<HumanBodyBones, Transform> b = animator.GetBoneTransform;
            references = new References
            {
                root = transform, pelvis = b(HumanBodyBones.Hips), spine = b(HumanBodyBones.Spine),
                chest = b(HumanBodyBones.UpperChest) ?? b(HumanBodyBones.Chest), neck = b(HumanBodyBones.Neck), head = b(HumanBodyBones.Head),
                leftUpperArm = b(HumanBodyBones.LeftUpperArm), leftForearm = b(HumanBodyBones.LeftLowerArm), leftHand = b(HumanBodyBones.LeftHand),
                rightUpperArm = b(HumanBodyBones.RightUpperArm), rightForearm = b(HumanBodyBones.RightLowerArm), rightHand = b(HumanBodyBones.RightHand),
                leftThigh = b(HumanBodyBones.LeftUpperLeg), leftCalf = b(HumanBodyBones.LeftLowerLeg), leftFoot = b(HumanBodyBones.LeftFoot),
                rightThigh = b(HumanBodyBones.RightUpperLeg), rightCalf = b(HumanBodyBones.RightLowerLeg), rightFoot = b(HumanBodyBones.RightFoot),
            };
            solver.SetToReferences(references);
        }

        void LateUpdate()
        {
            if (!solver.initiated)
            {
                if (!references.isFilled) AutoDetectReferences();
                else solver.SetToReferences(references);
            }
            solver.Update();
        }
    }

    [Serializable]
    public class IKSolverVR
    {
        [Serializable]
        public class Spine
        {
            public Transform headTarget, pelvisTarget;
            public float positionWeight = 1f, rotationWeight = 1f;
            public float pelvisPositionWeight, pelvisRotationWeight, maintainPelvisPosition = 0.2f;
            public float rotateChestByHands = 1f, maxRootAngle = 25f;
        }

        [Serializable]
        public class Arm
        {
            public Transform target;
            public float positionWeight = 1f, rotationWeight = 1f;
            public Vector3 wristToPalmAxis, palmToThumbAxis;
            internal Transform upper, lower, hand;
        }

        [Serializable]
        public class Leg
        {
            public Transform target;
            public float positionWeight, rotationWeight;
        }

        [Serializable]
        public class Locomotion
        {
            public float weight = 1f, footDistance = 0.3f, stepThreshold = 0.4f;
        }

        public Spine spine = new Spine();
        public Arm leftArm = new Arm(), rightArm = new Arm();
        public Leg leftLeg = new Leg(), rightLeg = new Leg();
        public Locomotion locomotion = new Locomotion();
        public bool plantFeet = true;
        public float IKPositionWeight = 1f;
        /// <summary>Called after each solve (the twist relaxers hook in here).</summary>
        public Action OnPostUpdate;

        Transform head, root;
        Transform[] bones = new Transform[0];
        Quaternion[] defaultRotations = new Quaternion[0];
        internal bool initiated;

        public void SetIKPositionWeight(float weight) { IKPositionWeight = Mathf.Clamp01(weight); }

        public void SetToReferences(VRIK.References r)
        {
            root = r.root;
            head = r.head;
            leftArm.upper = r.leftUpperArm; leftArm.lower = r.leftForearm; leftArm.hand = r.leftHand;
            rightArm.upper = r.rightUpperArm; rightArm.lower = r.rightForearm; rightArm.hand = r.rightHand;
            bones = Array.FindAll(new[] { r.head, r.leftUpperArm, r.leftForearm, r.leftHand, r.rightUpperArm, r.rightForearm, r.rightHand }, t => t != null);
            defaultRotations = Array.ConvertAll(bones, t => t.localRotation);
            initiated = true;
        }

        /// <summary>Puts the solved bones back into the pose they had when the references were set.</summary>
        public void Reset()
        {
            for (int i = 0; i < bones.Length; i++)
                if (bones[i] != null) bones[i].localRotation = defaultRotations[i];
        }

        public void Update()
        {
            if (!initiated) return;
            Reset();
            if (IKPositionWeight <= 0f) return;
            if (head != null && spine.headTarget != null)
                head.rotation = Quaternion.Slerp(head.rotation, spine.headTarget.rotation, spine.rotationWeight * IKPositionWeight);
            Solve(leftArm, -1f);
            Solve(rightArm, 1f);
            OnPostUpdate?.Invoke();
        }

        /// <summary>Two-bone reach: the elbow bends down and back in the plane of shoulder, target and that bend direction.</summary>
        void Solve(Arm arm, float side)
        {
            if (arm.target == null || arm.upper == null || arm.lower == null || arm.hand == null) return;
            float w = Mathf.Clamp01(arm.positionWeight * IKPositionWeight);
            if (w > 0f)
            {
                Vector3 a = arm.upper.position, b = arm.lower.position, c = arm.hand.position;
                float la = (b - a).magnitude, lb = (c - b).magnitude;
                Vector3 toTarget = arm.target.position - a;
                float d = Mathf.Clamp(toTarget.magnitude, Mathf.Abs(la - lb) + 0.001f, la + lb - 0.001f);
                Vector3 dir = toTarget.normalized;
                Vector3 bend = root != null ? root.rotation * new Vector3(0f, -1f, -0.5f) : new Vector3(0f, -1f, -0.5f);
                Vector3 perp = (bend - dir * Vector3.Dot(bend, dir)).normalized;
                float cos = Mathf.Clamp((la * la + d * d - lb * lb) / (2f * la * d), -1f, 1f);
                Vector3 elbow = a + dir * (la * cos) + perp * (la * Mathf.Sqrt(1f - cos * cos));
                Quaternion upper = Quaternion.FromToRotation(b - a, elbow - a) * arm.upper.rotation;
                arm.upper.rotation = Quaternion.Slerp(arm.upper.rotation, upper, w);
                Vector3 lowerPos = arm.lower.position;
                Quaternion lower = Quaternion.FromToRotation(arm.hand.position - lowerPos, a + dir * d - lowerPos) * arm.lower.rotation;
                arm.lower.rotation = Quaternion.Slerp(arm.lower.rotation, lower, w);
            }
            float rw = Mathf.Clamp01(arm.rotationWeight * IKPositionWeight);
            if (rw > 0f) arm.hand.rotation = Quaternion.Slerp(arm.hand.rotation, arm.target.rotation, rw);
        }
    }
}
