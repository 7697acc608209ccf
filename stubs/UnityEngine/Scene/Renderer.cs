// Stand-in for the engine's renderers and meshes: they keep their properties; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; foreach (var p in source.properties) properties[p.Key] = p.Value; }

        T Get<T>(string key, T fallback) { return properties.TryGetValue(key, out var v) && v is T t ? t : fallback; }
        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { properties[name] = (float)value; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }

    /// <summary>Per-renderer values that override its materials' ones.</summary>
    public sealed partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        internal void CopyTo(MaterialPropertyBlock dest) { dest.values.Clear(); foreach (var p in values) dest.values[p.Key] = p.Value; }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, float> globals = new Dictionary<string, float>();
        /// <summary>
        /// This never returns null. Any name gives a new shader, unlike Unity, which returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Bounds bounds { get; set; }
        public int vertexCount { get { return vertices.Length; } }
        public int subMeshCount { get; set; } = 1;
        public readonly List<string> blendShapeNames = new List<string>();
        public int GetBlendShapeIndex(string name) { return blendShapeNames.IndexOf(name); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public partial struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unlike Unity, where reading mesh gives the renderer its own copy, this returns the
        /// shared mesh itself, so edits reach every user of it.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public partial class Renderer : Component
    {
        bool enabledValue = true;
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        public Material[] sharedMaterials { get; set; } = new Material[0];
        /// <summary>
        /// Unlike Unity, which hands out per-renderer material copies, this returns the shared
        /// array and its materials.
        /// </summary>
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
        public Material sharedMaterial { get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; } set { sharedMaterials = new[] { value }; } }
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public int sortingOrder { get; set; }
        readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        public void GetPropertyBlock(MaterialPropertyBlock dest) { propertyBlock.CopyTo(dest); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyTo(propertyBlock); }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public partial class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return base.bounds;
                // Only the centre and the two extreme corners are transformed. Under rotation this
                // box can be smaller than Unity's, which encloses the whole rotated mesh bounds.
                var b = new Bounds(transform.TransformPoint(mesh.bounds.center), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(mesh.bounds.min));
                b.Encapsulate(transform.TransformPoint(mesh.bounds.max));
                return b;
            }
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public float GetBlendShapeWeight(int index) { return weights.TryGetValue(index, out var w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }
    }
}
