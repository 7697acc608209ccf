// Stand-in for the EVMC4U package's ExternalReceiver: applies received VMC root, bone and blendshape messages to a model.
using System;
using System.Collections.Generic;
using UnityEngine;
using VRM;

namespace EVMC4U
{
    /// <summary>Takes the messages of the uOscServer on its object and poses Model with them.</summary>
    public class ExternalReceiver : MonoBehaviour
    {
        public GameObject Model;
        public Transform RootPositionTransform;
        public Transform RootRotationTransform;
        /// <summary>Where the hips stay while received hips positions are not applied.</summary>
        public Vector3 hipsPosition;

        public bool RootPositionSynchronize = true;
        public bool RootRotationSynchronize = true;
        public bool HipsPositionSynchronize = true;
        public bool BonePositionSynchronize;
        public bool BlendShapeSynchronize = true;
        public bool EyeBoneSynchronizeCutoff;
        public bool HandPoseSynchronizeCutoff;
        public bool WristSynchronizeCutoff;
        public HashSet<HumanBodyBones> skipBones = new HashSet<HumanBodyBones>();

        GameObject boundModel;
        readonly Dictionary<HumanBodyBones, Transform> bones = new Dictionary<HumanBodyBones, Transform>();

        void Start()
        {
            GetComponent<uOSC.uOscServer>().onDataReceived.AddListener(OnDataReceived);
        }

        public void OnDataReceived(uOSC.Message message)
        {
            if (Model == null) return;
            var v = message.values;
            // This stub acts only on these four addresses and ignores all others, such as the
            // /VMC/Ext/OK status message that the EVMC4U receiver reads.
            switch (message.address)
            {
                case "/VMC/Ext/Root/Pos":
                    if (v.Length < 8) return;
                    if (RootPositionSynchronize && RootPositionTransform != null) RootPositionTransform.localPosition = Position(v);
                    if (RootRotationSynchronize && RootRotationTransform != null) RootRotationTransform.localRotation = Rotation(v);
                    break;
                case "/VMC/Ext/Bone/Pos":
                    if (v.Length < 8 || !Enum.TryParse(v[0] as string, out HumanBodyBones bone) || !Applies(bone)) return;
                    var t = Bone(bone);
                    if (t == null) return;
                    if (bone == HumanBodyBones.Hips) { if (HipsPositionSynchronize) t.localPosition = Position(v); else t.position = hipsPosition; }
                    else if (BonePositionSynchronize) t.localPosition = Position(v);
                    t.localRotation = Rotation(v);
                    break;
                case "/VMC/Ext/Blend/Val":
                    if (BlendShapeSynchronize && v.Length >= 2 && v[0] is string name && v[1] is float value && Proxy() is VRMBlendShapeProxy proxy)
                        proxy.AccumulateValue(Enum.TryParse(name, true, out BlendShapePreset preset) ? new BlendShapeKey(preset) : BlendShapeKey.CreateUnknown(name), value);
                    break;
                case "/VMC/Ext/Blend/Apply":
                    if (BlendShapeSynchronize) Proxy()?.Apply();
                    break;
            }
        }

        bool Applies(HumanBodyBones bone)
        {
            if (skipBones.Contains(bone)) return false;
            if (EyeBoneSynchronizeCutoff && (bone == HumanBodyBones.LeftEye || bone == HumanBodyBones.RightEye)) return false;
            if (WristSynchronizeCutoff && (bone == HumanBodyBones.LeftHand || bone == HumanBodyBones.RightHand)) return false;
            return !(HandPoseSynchronizeCutoff && bone >= HumanBodyBones.LeftThumbProximal && bone <= HumanBodyBones.RightLittleDistal);
        }

        Transform Bone(HumanBodyBones bone)
        {
            if (boundModel != Model)
            {
                bones.Clear();
                boundModel = Model;
            }
            if (!bones.TryGetValue(bone, out var t))
            {
                var animator = Model.GetComponent<Animator>();
                bones[bone] = t = animator != null ? animator.GetBoneTransform(bone) : null;
            }
            return t;
        }

        VRMBlendShapeProxy Proxy() { return Model.GetComponent<VRMBlendShapeProxy>(); }

        static Vector3 Position(object[] v) { return new Vector3(F(v[1]), F(v[2]), F(v[3])); }
        static Quaternion Rotation(object[] v) { return new Quaternion(F(v[4]), F(v[5]), F(v[6]), F(v[7])); }
        static float F(object o) { return o is float f ? f : 0f; }
    }
}
