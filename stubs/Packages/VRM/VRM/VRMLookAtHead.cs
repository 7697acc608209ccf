// Stand-in for the VRM package's look-at behaviour: turns the eye bones towards the target.
using UnityEngine;

namespace VRM
{
    /// <summary>
    /// While enabled with a Target, each eye bone turns from its rest pose by the yaw and pitch of the
    /// target seen from the eye in the head's frame, in Update or LateUpdate as UpdateType says. Runs
    /// after the face-tracking driver, whose eye writes it replaces.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public partial class VRMLookAtHead
    {
        Transform head, leftEye, rightEye;
        Quaternion leftRest, rightRest;

        void Update() { if (UpdateType == UpdateType.Update) LookAt(); }

        void LateUpdate() { if (UpdateType == UpdateType.LateUpdate) LookAt(); }

        void LookAt()
        {
            if (Target == null) return;
            if (head == null)
            {
                var animator = GetComponent<Animator>();
                if (animator == null || (head = animator.GetBoneTransform(HumanBodyBones.Head)) == null) return;
                leftEye = animator.GetBoneTransform(HumanBodyBones.LeftEye);
                rightEye = animator.GetBoneTransform(HumanBodyBones.RightEye);
                if (leftEye != null) leftRest = leftEye.localRotation;
                if (rightEye != null) rightRest = rightEye.localRotation;
            }
            Turn(leftEye, leftRest);
            Turn(rightEye, rightRest);
        }

        void Turn(Transform eye, Quaternion rest)
        {
            if (eye == null) return;
            Vector3 d = head.InverseTransformDirection(Target.position - eye.position);
            float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            float pitch = Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
            eye.localRotation = rest * Quaternion.Euler(-pitch, yaw, 0f);
        }
    }
}
