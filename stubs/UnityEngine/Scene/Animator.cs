// Stand-in for the engine's Animator and humanoid Avatar: the humanoid bone map, no animation playback.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    /// <summary>A humanoid avatar: which transform name stands for which bone.</summary>
    public partial class Avatar : Object
    {
        public readonly Dictionary<HumanBodyBones, string> boneNames = new Dictionary<HumanBodyBones, string>();
        public bool isHuman { get { return boneNames.Count > 0; } }
        /// <summary>
        /// This is fixed at true, unlike Unity, which reports whether the avatar was built
        /// correctly.
        /// </summary>
        public bool isValid { get { return true; } }
    }

    public partial class RuntimeAnimatorController : Object { }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isHuman { get { return avatar != null && avatar.isHuman; } }

        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            if (avatar == null || !avatar.boneNames.TryGetValue(bone, out var boneName)) return null;
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == boneName) return t;
            return null;
        }

        /// <summary>
        /// Update and both Play overloads do nothing here, while Unity evaluates and plays the
        /// controller's states.
        /// </summary>
        public void Update(float deltaTime) { }
        public void Play(string stateName) { }
        public void Play(string stateName, int layer, float normalizedTime = 0f) { }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var v) ? v : 0f; }
    }
}
