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

        public void LoadVrm(Transform root) { Root = root; }

        void Update()
        {
            if (Root == null) return;
            // Gusts swell and fade at the time factor's pace, blowing along the base orientation.
            Vector3 force = EnableWind ? WindBaseOrientation * StrengthFactor * (0.5f + 0.5f * Mathf.Sin(Time.time * TimeFactor)) : Vector3.zero;
            var animator = Root.GetComponent<Animator>();
            Transform chest = animator != null ? animator.GetBoneTransform(HumanBodyBones.Chest) : null;
            foreach (var bone in Root.GetComponentsInChildren<VRM.VRMSpringBone>())
                bone.ExternalForce = SkipChest && bone.RootBones.Exists(b => b != null && b.parent == chest) ? Vector3.zero : force;
        }
    }
}
