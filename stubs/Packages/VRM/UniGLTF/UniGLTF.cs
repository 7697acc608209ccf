// Stand-in for UniGLTF (part of the VRM package): GLB parsing into glTF data, accessor reading, and the imported instance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using VRMShaders;

namespace UniGLTF
{
    /// <summary>A parsed GLB: the glTF JSON and the binary chunk.</summary>
    public partial class GltfData : IDisposable
    {
        public readonly string TargetPath;
        public readonly JsonObject Json;
        public readonly byte[] Bin;

        public GltfData(string targetPath, JsonObject json, byte[] bin) { TargetPath = targetPath; Json = json; Bin = bin ?? new byte[0]; }

        public JsonObject Item(string array, int index)
        {
            var items = Json[array] as JsonArray;
            if (items == null || index < 0 || index >= items.Count) throw new FormatException("glTF " + array + "[" + index + "] is missing");
            return (JsonObject)items[index];
        }

        /// <summary>The bytes of a buffer view in the binary chunk.</summary>
        public ArraySegment<byte> GetBufferView(int index)
        {
            var view = Item("bufferViews", index);
            int offset = (int?)view["byteOffset"] ?? 0, length = (int)view["byteLength"];
            if (((int?)view["buffer"] ?? 0) != 0 || offset < 0 || length < 0 || offset + length > Bin.Length)
                throw new FormatException("glTF bufferView " + index + " lies outside the binary chunk");
            return new ArraySegment<byte>(Bin, offset, length);
        }

        static readonly Dictionary<string, int> Components = new Dictionary<string, int> { { "SCALAR", 1 }, { "VEC2", 2 }, { "VEC3", 3 }, { "VEC4", 4 }, { "MAT4", 16 } };

        /// <summary>An accessor's values as floats (float, unsigned byte/short/int components), tightly packed or strided.</summary>
        public float[] ReadAccessor(int index)
        {
            var acc = Item("accessors", index);
            int count = (int)acc["count"], type = (int)acc["componentType"], n = Components[(string)acc["type"]];
            int size = type == 5126 || type == 5125 ? 4 : type == 5123 || type == 5122 ? 2 : 1;
            var result = new float[count * n];
            // Sparse accessors are not read here: with no bufferView every value stays zero, and
            // any sparse section is ignored, while UniGLTF applies the sparse values.
            if (acc["bufferView"] == null) return result;
            var view = GetBufferView((int)acc["bufferView"]);
            int stride = (int?)Item("bufferViews", (int)acc["bufferView"])["byteStride"] ?? size * n, start = view.Offset + ((int?)acc["byteOffset"] ?? 0);
            if (count > 0 && start - view.Offset + (count - 1) * stride + size * n > view.Count) throw new FormatException("glTF accessor " + index + " runs past its bufferView");
            for (int i = 0; i < count; i++)
                for (int c = 0; c < n; c++)
                {
                    int p = start + i * stride + c * size;
                    result[i * n + c] = type == 5126 ? BitConverter.ToSingle(Bin, p) : type == 5125 ? BitConverter.ToUInt32(Bin, p)
                        : type == 5123 ? BitConverter.ToUInt16(Bin, p) : type == 5122 ? BitConverter.ToInt16(Bin, p) : Bin[p];
                }
            return result;
        }

        public void Dispose() { }
    }

    /// <summary>Parses GLB bytes: header "glTF" version 2, a JSON chunk, then an optional BIN chunk.</summary>
    public partial class GlbLowLevelParser
    {
        readonly string path;
        readonly byte[] bytes;

        public GlbLowLevelParser(string path, byte[] bytes) { this.path = path; this.bytes = bytes; }

        public GltfData Parse()
        {
            if (bytes == null || bytes.Length < 20 || Encoding.ASCII.GetString(bytes, 0, 4) != "glTF") throw new FormatException("not a GLB file: no glTF header");
            if (BitConverter.ToUInt32(bytes, 4) != 2) throw new FormatException("unsupported GLB version " + BitConverter.ToUInt32(bytes, 4));
            if (BitConverter.ToUInt32(bytes, 8) > bytes.Length) throw new FormatException("GLB file is truncated");
            JsonObject json = null;
            byte[] bin = null;
            for (int pos = 12; pos + 8 <= bytes.Length;)
            {
                int length = BitConverter.ToInt32(bytes, pos);
                uint type = BitConverter.ToUInt32(bytes, pos + 4);
                if (length < 0 || pos + 8 + length > bytes.Length) throw new FormatException("GLB chunk runs past the end of the file");
                if (json == null)
                {
                    if (type != 0x4E4F534A) throw new FormatException("GLB first chunk is not JSON");
                    try { json = JsonNode.Parse(Encoding.UTF8.GetString(bytes, pos + 8, length)) as JsonObject; }
                    catch (System.Text.Json.JsonException e) { throw new FormatException("GLB JSON chunk is not valid JSON: " + e.Message); }
                    if (json == null) throw new FormatException("GLB JSON chunk is not an object");
                }
                else if (type == 0x004E4942 && bin == null)
                {
                    bin = new byte[length];
                    Array.Copy(bytes, pos + 8, bin, 0, length);
                }
                pos += 8 + length;
            }
            if (json == null) throw new FormatException("GLB file has no JSON chunk");
            return new GltfData(path, json, bin);
        }
    }

    public partial class GlbFileParser
    {
        readonly string path;
        public GlbFileParser(string path) { this.path = path; }
        public GltfData Parse() { return new GlbLowLevelParser(path, File.ReadAllBytes(path)).Parse(); }
    }

    /// <summary>On the root of an imported model: owns its meshes, materials and textures.</summary>
    public partial class RuntimeGltfInstance : MonoBehaviour
    {
        public readonly List<(SubAssetKey, UnityEngine.Object)> Resources = new List<(SubAssetKey, UnityEngine.Object)>();

        public GameObject Root { get { return gameObject; } }

        /// <summary>The object of each glTF node, by node index.</summary>
        public IReadOnlyList<Transform> Nodes;

        public void ShowMeshes() { foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = true; }

        public void EnableUpdateWhenOffscreen() { foreach (var r in GetComponentsInChildren<SkinnedMeshRenderer>(true)) r.updateWhenOffscreen = true; }

        /// <summary>Hands each resource to the caller, which then destroys it; this instance no longer owns any.</summary>
        public void TransferOwnership(Action<SubAssetKey, UnityEngine.Object> take)
        {
            foreach (var (key, o) in Resources) take(key, o);
            Resources.Clear();
        }

        public void Dispose()
        {
            foreach (var (_, o) in Resources) Destroy(o);
            Resources.Clear();
            if (this != null) Destroy(gameObject);
        }
    }
}
