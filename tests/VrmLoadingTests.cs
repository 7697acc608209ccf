/*
 * Checks that VRM files written by VrmFiles load through the GLB parser and VRMImporterContext
 * into a model with humanoid, spring bone, blendshape and meta components. It also checks that
 * broken GLB containers, glTF without the VRM extension, and dangling references are refused.
 * Tests that need a broken file pass an Edit callback that changes the JSON before Build. The last
 * test sets a static accumulation flag and resets it in finally so later tests are not affected.
 */
using System;
using System.Linq;
using System.Text;
using UniGLTF;
using UnityEngine;
using VRM;
using Xunit;

namespace Tests
{
    public class VrmLoadingTests
    {
        /// <summary>
        /// Stops after building VRMData without importing, so parse-stage failures can be told
        /// apart from import-stage failures.
        /// </summary>
        static VRMData Data(byte[] bytes) { return new VRMData(new GlbLowLevelParser("", bytes).Parse()); }
        static RuntimeGltfInstance Load(string path) { return new VRMImporterContext(new VRMData(new GlbFileParser(path).Parse())).Load(); }

        [Fact]
        public void VrmLoadsIntoHierarchyWithHumanoidExpressionsAndMeta()
        {
            using var s = new SceneFixture();
            var model = Load(new VrmFiles().Write(s.DataPath));
            model.ShowMeshes();
            // Turns the indented tree into a slash path, for example "Hips\n  Spine\n    Chest"
            // becomes "Hips/Spine/  Chest" and then "Hips/Spine/Chest".
            Assert.Contains("Hips/Spine/Chest/Neck/Head", s.Run("tree model").Replace("\n  ", "/").Replace("  ", ""));
            var animator = model.Root.GetComponent<Animator>();
            Assert.Equal("LeftHand", animator.GetBoneTransform(HumanBodyBones.LeftHand).name);
            Assert.Equal(1.4f, animator.GetBoneTransform(HumanBodyBones.Head).position.y, 3);
            Assert.Equal(0.4f, model.Root.GetComponent<VRMHumanoidDescription>().Description.upperArmTwist, 3);
            Assert.Single(model.Root.GetComponentsInChildren<VRMSpringBone>());

            var face = model.Root.GetComponentsInChildren<SkinnedMeshRenderer>().Single();
            Assert.True(face.enabled);
            var clips = model.Root.GetComponent<VRMBlendShapeProxy>().BlendShapeAvatar.Clips;
            Assert.Equal(14, clips.Count);
            Assert.Equal((BlendShapePreset.Blink_L, BlendShapePreset.Unknown), (clips[7].Preset, clips[13].Preset));
            model.Root.GetComponent<VRMBlendShapeProxy>().ImmediatelySetValue(BlendShapeKey.CreateUnknown("Smirk"), 0.5f);
            // Proxy values run from 0 to 1 and mesh weights from 0 to 100, so 0.5 gives 50.
            Assert.Equal(50f, face.GetBlendShapeWeight(face.sharedMesh.GetBlendShapeIndex("Shape_Smirk")));

            var meta = model.Root.GetComponent<VRMMeta>().Meta;
            Assert.Equal(("Test Model", "Tester", LicenseType.CC_BY, 4), (meta.Title, meta.Author, meta.LicenseType, meta.Thumbnail.width));
        }

        [Fact]
        public void BrokenGlbIsRefused()
        {
            var good = new VrmFiles().Build();
            FormatException Refused(byte[] b) { return Assert.Throws<FormatException>(() => new GlbLowLevelParser("", b).Parse()); }
            Refused(Encoding.UTF8.GetBytes("not a model"));
            // Cutting off the last 8 bytes leaves the declared lengths longer than the data.
            Refused(good.Take(good.Length - 8).ToArray());
            Refused(VrmFiles.Glb(Encoding.UTF8.GetBytes("{\"nodes\": ["), new byte[0]));
            // In the GLB layout, offset 16 starts the first chunk's type field, so the chunk is no
            // longer tagged as JSON.
            good[16] = (byte)'B';
            Assert.Contains("not JSON", Refused(good).Message);
            // Offset 4 is the container version, and the chunk type is still broken, so the
            // version must be checked first.
            good[4] = 1;
            Assert.Contains("version", Refused(good).Message);
        }

        [Fact]
        public void GltfWithoutVrmExtensionOrWithBadReferencesIsRefused()
        {
            Assert.Throws<NotVrm0Exception>(() => Data(new VrmFiles { Edit = j => j.Remove("extensions") }.Build()));
            Assert.Throws<FormatException>(() => Data(new VrmFiles { Edit = j => j["extensions"]["VRM"].AsObject().Remove("humanoid") }.Build()));
            var badBone = Data(new VrmFiles { Edit = j => j["extensions"]["VRM"]["humanoid"]["humanBones"][0]["node"] = 99 }.Build());
            // A bone pointing at node 99 gets through VRMData and fails only at Load.
            Assert.Throws<FormatException>(() => new VRMImporterContext(badBone).Load());
            var badView = Data(new VrmFiles { Edit = j => j["bufferViews"][0]["byteLength"] = 100000 }.Build());
            // The bad byteLength shows up only in the async path, wrapped inside the task's
            // aggregate exception.
            Assert.IsType<FormatException>(new VRMImporterContext(badView).LoadAsync(null, null).Exception.InnerException);
        }

        [Fact]
        public void ProxySumsSharedBlendshapesUnlessMaxAccumulationIsOn()
        {
            // Pointing group 10's first bind at index 8 makes the Joy and Angry values meet on
            // blendshape 8.
            var model = new VRMImporterContext(Data(new VrmFiles { Edit = j => j["extensions"]["VRM"]["blendShapeMaster"]["blendShapeGroups"][10]["binds"][0]["index"] = 8 }.Build())).Load();
            var proxy = model.Root.GetComponent<VRMBlendShapeProxy>();
            var face = model.Root.GetComponentsInChildren<SkinnedMeshRenderer>(true).Single();
            proxy.AccumulateValue(new BlendShapeKey(BlendShapePreset.Joy), 0.6f);
            proxy.AccumulateValue(new BlendShapeKey(BlendShapePreset.Angry), 0.3f);
            proxy.Apply();
            // The values add up: 0.6 + 0.3 = 0.9, which is a weight of 90.
            Assert.Equal(90f, face.GetBlendShapeWeight(8), 3);
            BlendShapeAccumulationConfig.useMaxAccumulation = true;
            // With the max flag set, the larger value wins, 0.6, which is a weight of 60.
            try { proxy.Apply(); Assert.Equal(60f, face.GetBlendShapeWeight(8), 3); }
            finally { BlendShapeAccumulationConfig.useMaxAccumulation = false; }
        }
    }
}
