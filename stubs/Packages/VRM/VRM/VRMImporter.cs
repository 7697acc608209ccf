// Stand-in for the VRM package's 0.x importer: reads the VRM extension of parsed glTF data into a model (nodes, meshes,
// humanoid map, blendshape clips, meta, look-at and spring bone components).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UniGLTF;
using UnityEngine;
using VRMShaders;

namespace VRM
{
    public class NotVrm0Exception : Exception { public NotVrm0Exception(string message) : base(message) { } }

    /// <summary>glTF data with its VRM 0.x extension; throws NotVrm0Exception when there is none.</summary>
    public partial class VRMData
    {
        public readonly GltfData Data;
        public readonly JsonObject VrmExtension;

        public VRMData(GltfData data)
        {
            Data = data;
            VrmExtension = data.Json["extensions"]?["VRM"] as JsonObject;
            if (VrmExtension == null) throw new NotVrm0Exception("not a VRM file: the glTF has no VRM extension");
            if (!(VrmExtension["humanoid"]?["humanBones"] is JsonArray)) throw new FormatException("VRM extension has no humanoid bones");
        }
    }

    public partial class VRMImporterContext : IDisposable
    {
        readonly VRMData vrm;
        GltfData Data { get { return vrm.Data; } }

        /// <summary>
        /// The external object map, texture deserializer and material generator are ignored in this
        /// stub; UniVRM's importer uses them to reuse given assets and to build textures and
        /// materials.
        /// </summary>
        public VRMImporterContext(VRMData data, IReadOnlyDictionary<SubAssetKey, UnityEngine.Object> externalObjectMap = null, object textureDeserializer = null, object materialGenerator = null) { vrm = data; }

        /// <summary>
        /// This stub loads synchronously and ignores awaitCaller and measureTime; in UniVRM,
        /// LoadAsync yields through the await caller between its steps.
        /// </summary>
        public Task<RuntimeGltfInstance> LoadAsync(object awaitCaller = null, Func<string, IDisposable> measureTime = null)
        {
            try { return Task.FromResult(Load()); }
            catch (Exception e) { return Task.FromException<RuntimeGltfInstance>(e); }
        }

        public RuntimeGltfInstance Load()
        {
            var nodesJson = Data.Json["nodes"] as JsonArray ?? new JsonArray();
            var name = Path.GetFileNameWithoutExtension(Data.TargetPath ?? "");
            var root = new GameObject(name == "" ? "VRM" : name);
            var instance = root.AddComponent<RuntimeGltfInstance>();
            var nodes = new Transform[nodesJson.Count];
            var names = new HashSet<string>();
            for (int i = 0; i < nodes.Length; i++)
            {
                var n = (JsonObject)nodesJson[i];
                var nodeName = (string)n["name"] ?? "node" + i;
                if (!names.Add(nodeName)) names.Add(nodeName += "_" + i);
                nodes[i] = new GameObject(nodeName).transform;
                float[] t = Floats(n["translation"], 0, 0, 0), r = Floats(n["rotation"], 0, 0, 0, 1), s = Floats(n["scale"], 1, 1, 1);
                nodes[i].localPosition = new Vector3(-t[0], t[1], t[2]);
                nodes[i].localRotation = new Quaternion(r[0], -r[1], -r[2], r[3]);
                nodes[i].localScale = new Vector3(s[0], s[1], s[2]);
            }
            for (int i = 0; i < nodes.Length; i++)
                foreach (var c in nodesJson[i]["children"] as JsonArray ?? new JsonArray())
                    nodes[Index(c, nodes.Length, "node")].SetParent(nodes[i], false);
            foreach (var t in nodes) if (t.parent == null) t.SetParent(root.transform, false);
            instance.Nodes = nodes;

            var materials = new Dictionary<int, Material>();
            var meshNodes = new Dictionary<int, Transform>();
            for (int i = 0; i < nodes.Length; i++)
                if (nodesJson[i]["mesh"] != null) AddMesh(instance, (JsonObject)nodesJson[i], nodes, nodes[i], materials, meshNodes);

            var animator = root.AddComponent<Animator>();
            // The Avatar here only holds bone names; UniVRM builds a humanoid Avatar from the bone
            // transforms with Unity's AvatarBuilder.
            animator.avatar = new Avatar { name = root.name + "Avatar" };
            foreach (JsonObject b in vrm.VrmExtension["humanoid"]["humanBones"].AsArray())
                if (Enum.TryParse<HumanBodyBones>((string)b["bone"], true, out var bone))
                    animator.avatar.boneNames[bone] = nodes[Index(b["node"], nodes.Length, "node")].name;
            var h = vrm.VrmExtension["humanoid"];
            var description = ScriptableObject.CreateInstance<UniHumanoid.AvatarDescription>();
            description.armStretch = (float?)h["armStretch"] ?? description.armStretch;
            description.legStretch = (float?)h["legStretch"] ?? description.legStretch;
            description.upperArmTwist = (float?)h["upperArmTwist"] ?? description.upperArmTwist;
            description.lowerArmTwist = (float?)h["lowerArmTwist"] ?? description.lowerArmTwist;
            description.upperLegTwist = (float?)h["upperLegTwist"] ?? description.upperLegTwist;
            description.lowerLegTwist = (float?)h["lowerLegTwist"] ?? description.lowerLegTwist;
            description.feetSpacing = (float?)h["feetSpacing"] ?? 0f;
            description.hasTranslationDoF = (bool?)h["hasTranslationDoF"] ?? false;
            root.AddComponent<VRMHumanoidDescription>().Description = description;

            var proxy = root.AddComponent<VRMBlendShapeProxy>();
            proxy.BlendShapeAvatar = ScriptableObject.CreateInstance<BlendShapeAvatar>();
            foreach (JsonObject g in vrm.VrmExtension["blendShapeMaster"]?["blendShapeGroups"] as JsonArray ?? new JsonArray())
            {
                var clip = ScriptableObject.CreateInstance<BlendShapeClip>();
                clip.BlendShapeName = (string)g["name"] ?? "";
                clip.name = clip.BlendShapeName;
                Enum.TryParse((string)g["presetName"] ?? "unknown", true, out clip.Preset);
                clip.IsBinary = (bool?)g["isBinary"] ?? false;
                // Only binds are read here; UniVRM also reads each group's materialValues into the
                // clip.
                clip.Values = (g["binds"] as JsonArray ?? new JsonArray()).Select(b => new BlendShapeBinding
                {
                    RelativePath = meshNodes.TryGetValue((int)b["mesh"], out var t) ? RelativePath(t, root.transform) : throw new FormatException("VRM blendshape bind names mesh " + b["mesh"] + ", which no node shows"),
                    Index = (int)b["index"],
                    Weight = (float?)b["weight"] ?? 100f,
                }).ToArray();
                proxy.BlendShapeAvatar.Clips.Add(clip);
            }

            root.AddComponent<VRMMeta>().Meta = ReadMeta(true);
            if (root.GetComponent<VRMMeta>().Meta.Thumbnail != null) instance.Resources.Add((new SubAssetKey(typeof(Texture2D), "thumbnail"), root.GetComponent<VRMMeta>().Meta.Thumbnail));
            // This stub adds no first-person setup and no look-at applyer; UniVRM's importer also
            // adds VRMFirstPerson and a bone or blendshape look-at applyer from the firstPerson
            // data.
            root.AddComponent<VRMLookAtHead>();

            var secondary = new GameObject("secondary");
            secondary.transform.SetParent(root.transform, false);
            // Collider groups are not read here; UniVRM also builds VRMSpringBoneColliderGroup
            // components and links them to the spring bones.
            foreach (JsonObject g in vrm.VrmExtension["secondaryAnimation"]?["boneGroups"] as JsonArray ?? new JsonArray())
            {
                var spring = secondary.AddComponent<VRMSpringBone>();
                spring.m_comment = (string)g["comment"];
                spring.m_stiffnessForce = (float?)g["stiffiness"] ?? 1f;
                spring.m_gravityPower = (float?)g["gravityPower"] ?? 0f;
                var dir = g["gravityDir"];
                spring.m_gravityDir = dir == null ? new Vector3(0, -1, 0) : new Vector3(-(float)dir["x"], (float)dir["y"], (float)dir["z"]);
                spring.m_dragForce = (float?)g["dragForce"] ?? 0.4f;
                spring.m_hitRadius = (float?)g["hitRadius"] ?? 0.02f;
                int center = (int?)g["center"] ?? -1;
                spring.m_center = center >= 0 ? nodes[Index(g["center"], nodes.Length, "node")] : null;
                foreach (var b in g["bones"] as JsonArray ?? new JsonArray()) spring.RootBones.Add(nodes[Index(b, nodes.Length, "node")]);
            }
            return instance;
        }

        /// <summary>
        /// Only positions and indices are read here; UniVRM also imports normals, UVs, bone
        /// weights, bind poses and blendshape frames. This stub adds blendshape names with no
        /// frames.
        /// </summary>
        void AddMesh(RuntimeGltfInstance instance, JsonObject node, Transform[] nodes, Transform target, Dictionary<int, Material> materials, Dictionary<int, Transform> meshNodes)
        {
            int meshIndex = (int)node["mesh"];
            var meshJson = Data.Item("meshes", meshIndex);
            var mesh = new Mesh { name = (string)meshJson["name"] ?? "mesh" + meshIndex };
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            var mats = new List<Material>();
            var primitives = meshJson["primitives"].AsArray();
            foreach (JsonObject p in primitives)
            {
                int offset = vertices.Count;
                var pos = Data.ReadAccessor((int)p["attributes"]["POSITION"]);
                for (int i = 0; i + 2 < pos.Length; i += 3) vertices.Add(new Vector3(-pos[i], pos[i + 1], pos[i + 2]));
                var idx = p["indices"] != null ? Data.ReadAccessor((int)p["indices"]) : Enumerable.Range(0, pos.Length / 3).Select(i => (float)i).ToArray();
                for (int i = 0; i + 2 < idx.Length; i += 3) triangles.AddRange(new[] { offset + (int)idx[i], offset + (int)idx[i + 2], offset + (int)idx[i + 1] });
                int m = (int?)p["material"] ?? -1;
                if (m >= 0 && !materials.ContainsKey(m))
                {
                    var shader = (string)vrm.VrmExtension["materialProperties"]?[m]?["shader"] ?? "Standard";
                    // The material takes only the shader name in this stub; UniVRM's material
                    // import also sets the VRM material's textures and properties.
                    materials[m] = new Material(Shader.Find(shader)) { name = (string)Data.Item("materials", m)["name"] ?? "material" + m };
                    instance.Resources.Add((new SubAssetKey(typeof(Material), materials[m].name), materials[m]));
                }
                if (m >= 0) mats.Add(materials[m]);
            }
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.subMeshCount = primitives.Count;
            mesh.RecalculateBounds();
            var targetNames = meshJson["extras"]?["targetNames"] as JsonArray ?? primitives[0]["extras"]?["targetNames"] as JsonArray;
            int targets = (primitives[0]["targets"] as JsonArray)?.Count ?? 0;
            for (int i = 0; i < targets; i++) mesh.blendShapeNames.Add(targetNames != null && i < targetNames.Count ? (string)targetNames[i] : i.ToString());
            instance.Resources.Add((new SubAssetKey(typeof(Mesh), mesh.name), mesh));
            if (!meshNodes.ContainsKey(meshIndex)) meshNodes[meshIndex] = target;

            Renderer renderer;
            if (node["skin"] != null || targets > 0)
            {
                var smr = target.gameObject.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMesh = mesh;
                if (node["skin"] != null)
                {
                    var skin = Data.Item("skins", (int)node["skin"]);
                    smr.bones = skin["joints"].AsArray().Select(j => nodes[Index(j, nodes.Length, "joint")]).ToArray();
                    smr.rootBone = skin["skeleton"] != null ? nodes[Index(skin["skeleton"], nodes.Length, "skeleton")] : smr.bones.FirstOrDefault();
                }
                renderer = smr;
            }
            else
            {
                target.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                renderer = target.gameObject.AddComponent<MeshRenderer>();
            }
            renderer.sharedMaterials = mats.ToArray();
            renderer.enabled = false;
        }

        /// <summary>The meta of the VRM extension; the thumbnail texture is decoded only when asked for.</summary>
        public VRMMetaObject ReadMeta(bool createThumbnail = false)
        {
            var m = vrm.VrmExtension["meta"] as JsonObject ?? new JsonObject();
            var meta = ScriptableObject.CreateInstance<VRMMetaObject>();
            meta.Title = (string)m["title"];
            meta.Version = (string)m["version"];
            meta.Author = (string)m["author"];
            meta.ContactInformation = (string)m["contactInformation"];
            meta.Reference = (string)m["reference"];
            meta.OtherPermissionUrl = (string)m["otherPermissionUrl"];
            meta.OtherLicenseUrl = (string)m["otherLicenseUrl"];
            Enum.TryParse((string)m["allowedUserName"], true, out meta.AllowedUser);
            Enum.TryParse((string)m["violentUssageName"], true, out meta.ViolentUssage);
            Enum.TryParse((string)m["sexualUssageName"], true, out meta.SexualUssage);
            Enum.TryParse((string)m["commercialUssageName"], true, out meta.CommercialUssage);
            Enum.TryParse((string)m["licenseName"], true, out meta.LicenseType);
            int texture = (int?)m["texture"] ?? -1;
            if (createThumbnail && texture >= 0)
            {
                var image = Data.Item("images", (int)Data.Item("textures", texture)["source"]);
                var bytes = Data.GetBufferView((int)image["bufferView"]);
                var tex = new Texture2D(2, 2) { name = (string)image["name"] ?? "thumbnail" };
                if (!tex.LoadImage(bytes.ToArray())) throw new FormatException("VRM thumbnail is not an image");
                meta.Thumbnail = tex;
            }
            return meta;
        }

        /// <summary>
        /// Does nothing in this stub; UniVRM's Dispose destroys the loaded resources that were not
        /// handed over to the instance.
        /// </summary>
        public void Dispose() { }

        static float[] Floats(JsonNode node, params float[] fallback)
        {
            return node is JsonArray a ? a.Select(v => (float)v).ToArray() : fallback;
        }

        static int Index(JsonNode node, int count, string what)
        {
            int i = (int)node;
            if (i < 0 || i >= count) throw new FormatException("glTF " + what + " index " + i + " is out of range");
            return i;
        }

        static string RelativePath(Transform t, Transform root)
        {
            return t == root ? "" : t.parent == root ? t.name : RelativePath(t.parent, root) + "/" + t.name;
        }
    }

    public enum AllowedUser { OnlyAuthor, ExplicitlyLicensedPerson, Everyone }
    public enum UssageLicense { Disallow, Allow }
    public enum LicenseType { Redistribution_Prohibited, CC0, CC_BY, CC_BY_NC, CC_BY_SA, CC_BY_NC_SA, CC_BY_ND, CC_BY_NC_ND, Other }

    public partial class VRMMetaObject : ScriptableObject
    {
        public string Version, Author, ContactInformation, Reference, Title, OtherPermissionUrl, OtherLicenseUrl;
        public Texture2D Thumbnail;
        public AllowedUser AllowedUser;
        public UssageLicense ViolentUssage, SexualUssage, CommercialUssage;
        public LicenseType LicenseType;
    }

    public partial class VRMMeta : MonoBehaviour { public VRMMetaObject Meta; }

    public partial class VRMHumanoidDescription : MonoBehaviour { public UniHumanoid.AvatarDescription Description; }

    public enum UpdateType { None, Update, LateUpdate }

    /// <summary>The model's look-at: where its eyes should look; plain here.</summary>
    public partial class VRMLookAtHead : MonoBehaviour
    {
        public Transform Target;
        public UpdateType UpdateType = UpdateType.Update;
    }

    /// <summary>A spring bone group's settings as the file gives them; no simulation here.</summary>
    public partial class VRMSpringBone : MonoBehaviour
    {
        public enum SpringBoneUpdateType { LateUpdate, FixedUpdate }
        public string m_comment;
        public float m_stiffnessForce = 1f, m_gravityPower, m_dragForce = 0.4f, m_hitRadius = 0.02f;
        public Vector3 m_gravityDir = new Vector3(0, -1, 0);
        public Transform m_center;
        public List<Transform> RootBones = new List<Transform>();
        public SpringBoneUpdateType m_updateType = SpringBoneUpdateType.LateUpdate;
        /// <summary>A force from outside (wind), held for the simulation that this stand-in does not run.</summary>
        public Vector3 ExternalForce;
    }

    /// <summary>How the proxy combines clips that move the same blendshape: summed (default) or the largest.</summary>
    public static partial class BlendShapeAccumulationConfig { public static bool useMaxAccumulation; }
}
