using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using UniGLTF;
using UnityEngine;
using VRM;
using Xunit;

namespace Tests
{
    public class VrmLoadingTests
    {
        static RuntimeGltfInstance Load(string path) { return new VRMImporterContext(new VRMData(new GlbFileParser(path).Parse())).Load(); }

        [Fact]
        public void VrmLoadsIntoHierarchyWithHumanoidExpressionsAndMeta()
        {
            using var s = new SceneFixture();
            var path = new VrmFiles().Write(s.DataPath);
            var model = Load(path);
            model.ShowMeshes();
            s.Frames(1);
            Assert.Contains("Hips/Spine/Chest/Neck/Head", s.Run("tree model").Replace("\n  ", "/").Replace("  ", ""));
            var animator = model.Root.GetComponent<Animator>();
            Assert.Equal("LeftHand", animator.GetBoneTransform(HumanBodyBones.LeftHand).name);
            Assert.Equal(1.55f, animator.GetBoneTransform(HumanBodyBones.Head).position.y, 3);
            Assert.Equal(0.4f, model.Root.GetComponent<VRMHumanoidDescription>().Description.upperArmTwist, 3);
            Assert.Single(model.Root.GetComponentsInChildren<VRMSpringBone>());

            var face = model.Root.GetComponentsInChildren<SkinnedMeshRenderer>().Single();
            Assert.True(face.enabled);
            Assert.Equal("Shape_joy", face.sharedMesh.GetBlendShapeName(face.sharedMesh.GetBlendShapeIndex("Shape_joy")));
            var proxy = model.Root.GetComponent<VRMBlendShapeProxy>();
            Assert.Equal(14, proxy.BlendShapeAvatar.Clips.Count);
            Assert.Equal(BlendShapePreset.Blink_L, proxy.BlendShapeAvatar.Clips[7].Preset);
            Assert.Equal(BlendShapePreset.Unknown, proxy.BlendShapeAvatar.Clips.Last().Preset);
            proxy.ImmediatelySetValue(BlendShapeKey.CreateUnknown("Smirk"), 0.5f);
            Assert.Equal(50f, face.GetBlendShapeWeight(face.sharedMesh.GetBlendShapeIndex("Shape_Smirk")));

            var meta = model.Root.GetComponent<VRMMeta>().Meta;
            Assert.Equal(("Test Model", "Tester", LicenseType.CC_BY, AllowedUser.Everyone), (meta.Title, meta.Author, meta.LicenseType, meta.AllowedUser));
            Assert.Equal(4, meta.Thumbnail.width);
            using (var context = new VRMImporterContext(new VRMData(new GlbFileParser(path).Parse())))
                Assert.Null(context.ReadMeta(false).Thumbnail);
        }

        [Fact]
        public void BrokenGlbIsRefused()
        {
            var good = new VrmFiles().Build();
            Assert.Throws<FormatException>(() => new GlbLowLevelParser("", Encoding.UTF8.GetBytes("this is a text file, not a model")).Parse());
            var v1 = (byte[])good.Clone(); v1[4] = 1;
            Assert.Contains("version", Assert.Throws<FormatException>(() => new GlbLowLevelParser("", v1).Parse()).Message);
            Assert.Contains("truncated", Assert.Throws<FormatException>(() => new GlbLowLevelParser("", good.Take(good.Length - 8).ToArray()).Parse()).Message);
            Assert.Contains("JSON", Assert.Throws<FormatException>(() => new GlbLowLevelParser("", VrmFiles.Glb(Encoding.UTF8.GetBytes("{\"nodes\": ["), new byte[0])).Parse()).Message);
            var binFirst = (byte[])good.Clone(); binFirst[16] = (byte)'B';
            Assert.Contains("not JSON", Assert.Throws<FormatException>(() => new GlbLowLevelParser("", binFirst).Parse()).Message);
        }

        [Fact]
        public void GltfWithoutVrmExtensionOrWithBadReferencesIsRefused()
        {
            Assert.Throws<NotVrm0Exception>(() => new VRMData(new GlbLowLevelParser("", new VrmFiles { Edit = j => j.Remove("extensions") }.Build()).Parse()));
            Assert.Throws<FormatException>(() => new VRMData(new GlbLowLevelParser("", new VrmFiles { Edit = j => j["extensions"]["VRM"].AsObject().Remove("humanoid") }.Build()).Parse()));
            var badBone = new VrmFiles { Edit = j => j["extensions"]["VRM"]["humanoid"]["humanBones"][0]["node"] = 99 }.Build();
            Assert.Contains("out of range", Assert.Throws<FormatException>(() => new VRMImporterContext(new VRMData(new GlbLowLevelParser("", badBone).Parse())).Load()).Message);
            var badView = new VrmFiles { Edit = j => j["bufferViews"][0]["byteLength"] = 100000 }.Build();
            var task = new VRMImporterContext(new VRMData(new GlbLowLevelParser("", badView).Parse())).LoadAsync(null, null);
            Assert.IsType<FormatException>(task.Exception.InnerException);
        }

        [Fact]
        public void ProxySumsSharedBlendshapesUnlessMaxAccumulationIsOn()
        {
            using var s = new SceneFixture();
            var model = Load(new VrmFiles { Edit = j => j["extensions"]["VRM"]["blendShapeMaster"]["blendShapeGroups"][10]["binds"][0]["index"] = 8 }.Write(s.DataPath));
            var proxy = model.Root.GetComponent<VRMBlendShapeProxy>();
            var face = model.Root.GetComponentsInChildren<SkinnedMeshRenderer>(true).Single();
            proxy.AccumulateValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Joy), 0.6f);
            proxy.AccumulateValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Angry), 0.3f);
            proxy.Apply();
            Assert.Equal(90f, face.GetBlendShapeWeight(8), 3);
            try
            {
                BlendShapeAccumulationConfig.useMaxAccumulation = true;
                proxy.Apply();
                Assert.Equal(60f, face.GetBlendShapeWeight(8), 3);
            }
            finally { BlendShapeAccumulationConfig.useMaxAccumulation = false; }
        }
    }
}
