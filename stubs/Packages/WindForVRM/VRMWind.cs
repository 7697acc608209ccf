// Stand-in for the WindForVRM package's VRMWind: keeps the wind settings and pushes a gusting external force into the model's spring bones.
using UnityEngine;

namespace WindForVRM
{
    public class VRMWind : MonoBehaviour
    {
        public bool SkipChest;
        public float StrengthFactor = 1f;
        public float TimeFactor = 1f;
        public Vector3 WindBaseOrientation;
        public bool EnableWind;
        public Transform Root;

        VRM.VRMSpringBone[] bones = new VRM.VRMSpringBone[0];
        Transform chest;

        public void LoadVrm(Transform root)
        {
            Root = root;
            bones = root.GetComponentsInChildren<VRM.VRMSpringBone>();
            var animator = root.GetComponent<Animator>();
            chest = animator != null ? animator.GetBoneTransform(HumanBodyBones.Chest) : null;
        }

        void Update()
        {
            // Gusts swell and fade at the time factor's pace, blowing along the base orientation.
            Vector3 force = EnableWind ? WindBaseOrientation * StrengthFactor * (0.5f + 0.5f * Mathf.Sin(Time.time * TimeFactor)) : Vector3.zero;
            foreach (var bone in bones)
                if (bone != null)
                    bone.ExternalForce = SkipChest && bone.RootBones.Exists(b => b != null && b.parent == chest) ? Vector3.zero : force;
        }
    }
}
