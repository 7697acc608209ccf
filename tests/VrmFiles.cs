/*
 * Build gathers every binary block into one buffer through the local View and Accessor functions,
 * then lays out the bone hierarchy, the clip groups and the glTF tree that points into that
 * buffer. Edit may change the tree before it is serialised, and Glb packs JSON and buffer into one
 * binary file. Write stores that output under a directory for tests to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Tests
{
    /// <summary>Builds small .vrm files (GLB, VRM 0.x): a skeleton, a skinned mesh "Face" with a blendshape per clip, a clip
    /// per preset and custom name (neutral binds nothing), meta, a PNG thumbnail; blendshape names are "Shape_" and the clip. Edit gets the glTF JSON last.</summary>
    public class VrmFiles
    {
        /// <summary>
        /// Node i is Bones[i]; each name, with its first letter lowered, is also the humanoid bone
        /// name.
        /// </summary>
        public static readonly string[] Bones = { "Hips", "Spine", "Chest", "Neck", "Head", "LeftEye", "RightEye", "Jaw", "LeftUpperArm", "LeftLowerArm", "LeftHand",
            "RightUpperArm", "RightLowerArm", "RightHand", "LeftUpperLeg", "LeftLowerLeg", "LeftFoot", "RightUpperLeg", "RightLowerLeg", "RightFoot" };
        /// <summary>
        /// Parent index of each bone, -1 for the root: LeftEye (5) hangs from Head (4),
        /// LeftUpperArm (8) from Chest (2), LeftUpperLeg (14) from Hips (0).
        /// </summary>
        static readonly int[] Parents = { -1, 0, 1, 2, 3, 4, 4, 4, 2, 8, 9, 2, 11, 12, 0, 14, 15, 0, 17, 18 };
        public List<string> Presets = new List<string> { "neutral", "a", "i", "u", "e", "o", "blink", "blink_l", "blink_r", "joy", "angry", "sorrow", "fun" };
        public List<string> Custom = new List<string> { "Smirk" };
        public string Title = "Test Model", Author = "Tester", License = "CC_BY";
        public bool Thumbnail = true;
        /// <summary>
        /// Receives the finished tree just before serialising, so it can change or remove anything,
        /// though the binary buffer is already fixed.
        /// </summary>
        public Action<JsonObject> Edit;

        public byte[] Build()
        {
            var bin = new MemoryStream();
            var views = new JsonArray();
            var accessors = new JsonArray();
            // Appends data to the shared buffer, records offset and length as a view, and pads
            // with zeros to a 4-byte boundary so the next view starts aligned: a 10-byte block is
            // followed by 2 zeros.
            int View(byte[] data)
            {
                views.Add(new JsonObject { ["byteOffset"] = bin.Position, ["byteLength"] = data.Length });
                bin.Write(data);
                while (bin.Position % 4 != 0) bin.WriteByte(0);
                return views.Count - 1;
            }
            // Wraps a new view in an accessor and returns its index for the mesh JSON.
            int Accessor(byte[] data, int type, int count, string kind)
            {
                accessors.Add(new JsonObject { ["bufferView"] = View(data), ["componentType"] = type, ["count"] = count, ["type"] = kind });
                return accessors.Count - 1;
            }
            // Three vertices, nine floats or 36 bytes, at heights 1.5 to 1.6.
            var positions = Accessor(new[] { 0f, 1.5f, 0f, 0.1f, 1.5f, 0f, 0f, 1.6f, 0f }.SelectMany(BitConverter.GetBytes).ToArray(), 5126, 3, "VEC3");
            var indices = Accessor(new ushort[] { 0, 1, 2, 0 }.SelectMany(BitConverter.GetBytes).ToArray(), 5123, 3, "SCALAR");
            // 36 zero bytes form three three-component deltas of 4 bytes each; every morph target
            // points at this accessor, so no clip moves a vertex.
            var delta = Accessor(new byte[36], 5126, 3, "VEC3");
            // Morph target order is presets without neutral, then custom names: with the defaults
            // a is 0, fun 11 and Smirk 12.
            var shapes = Presets.Where(p => p != "neutral").Concat(Custom).ToList();

            var nodes = new JsonArray();
            // Left bones sit at x 0.1, Right at -0.1; Hips at y 1, names with Leg at -0.4, others
            // at 0.1, so LeftLowerLeg gets (0.1, -0.4, 0) and Spine (0, 0.1, 0).
            foreach (var b in Bones)
                nodes.Add(new JsonObject { ["name"] = b, ["translation"] = new JsonArray(b.StartsWith("Left") ? 0.1f : b.StartsWith("Right") ? -0.1f : 0f, b == "Hips" ? 1f : b.Contains("Leg") ? -0.4f : 0.1f, 0f) });
            // Fills each parent's children array, created on first use, from Parents; the root is
            // skipped.
            for (int i = 1; i < Bones.Length; i++) (nodes[Parents[i]]["children"] ??= new JsonArray()).AsArray().Add(i);
            // Face is node Bones.Length, 20, listed beside Hips as a scene root.
            nodes.Add(new JsonObject { ["name"] = "Face", ["mesh"] = 0, ["skin"] = 0 });

            var images = new JsonArray();
            // With Thumbnail off there is no image or texture and meta texture is -1.
            if (Thumbnail) images.Add(new JsonObject { ["mimeType"] = "image/png", ["bufferView"] = View(new Texture2D(4, 2).EncodeToPNG()) });
            var groups = new JsonArray();
            foreach (var p in Presets)
                groups.Add(Group(p == "neutral" ? "Neutral" : p, p, p == "neutral" ? -1 : shapes.IndexOf(p)));
            foreach (var c in Custom) groups.Add(Group(c, "unknown", shapes.IndexOf(c)));

            var json = new JsonObject
            {
                ["asset"] = new JsonObject { ["version"] = "2.0" },
                ["scene"] = 0,
                ["scenes"] = new JsonArray(new JsonObject { ["nodes"] = new JsonArray(0, Bones.Length) }),
                ["nodes"] = nodes,
                ["meshes"] = new JsonArray(new JsonObject
                {
                    ["name"] = "Face",
                    ["primitives"] = new JsonArray(new JsonObject
                    {
                        ["attributes"] = new JsonObject { ["POSITION"] = positions },
                        ["indices"] = indices,
                        ["material"] = 0,
                        ["targets"] = new JsonArray(shapes.Select(_ => (JsonNode)new JsonObject { ["POSITION"] = delta }).ToArray()),
                        ["extras"] = new JsonObject { ["targetNames"] = new JsonArray(shapes.Select(s => (JsonNode)("Shape_" + s)).ToArray()) },
                    }),
                }),
                ["materials"] = new JsonArray(new JsonObject { ["name"] = "Skin" }),
                ["skins"] = new JsonArray(new JsonObject { ["joints"] = new JsonArray(Enumerable.Range(0, Bones.Length).Select(i => (JsonNode)i).ToArray()) }),
                ["images"] = images,
                ["textures"] = Thumbnail ? new JsonArray(new JsonObject { ["source"] = 0 }) : new JsonArray(),
                ["accessors"] = accessors,
                ["bufferViews"] = views,
                ["buffers"] = new JsonArray(new JsonObject { ["byteLength"] = bin.Length }),
                ["extensions"] = new JsonObject
                {
                    ["VRM"] = new JsonObject
                    {
                        ["meta"] = new JsonObject
                        {
                            ["title"] = Title, ["author"] = Author, ["texture"] = Thumbnail ? 0 : -1,
                            ["allowedUserName"] = "Everyone", ["commercialUssageName"] = "Allow", ["licenseName"] = License,
                        },
                        ["humanoid"] = new JsonObject
                        {
                            ["humanBones"] = new JsonArray(Bones.Select((b, i) => (JsonNode)new JsonObject { ["bone"] = char.ToLowerInvariant(b[0]) + b.Substring(1), ["node"] = i }).ToArray()),
                            ["upperArmTwist"] = 0.4,
                        },
                        ["blendShapeMaster"] = new JsonObject { ["blendShapeGroups"] = groups },
                        ["secondaryAnimation"] = new JsonObject { ["boneGroups"] = new JsonArray(new JsonObject { ["stiffiness"] = 0.8, ["bones"] = new JsonArray(4) }) },
                    },
                },
            };
            Edit?.Invoke(json);
            return Glb(Encoding.UTF8.GetBytes(json.ToJsonString()), bin.ToArray());
        }

        /// <summary>
        /// Binds the clip to one morph target of mesh 0 at weight 100, or to nothing when shape is
        /// negative.
        /// </summary>
        static JsonObject Group(string name, string preset, int shape)
        {
            var binds = new JsonArray();
            if (shape >= 0) binds.Add(new JsonObject { ["mesh"] = 0, ["index"] = shape, ["weight"] = 100 });
            return new JsonObject { ["name"] = name, ["presetName"] = preset, ["binds"] = binds };
        }

        public static byte[] Glb(byte[] json, byte[] bin)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Chunk lengths round up to a multiple of 4, so a 13-byte JSON gives jl 16; the total
            // counts the 12-byte header and two 8-byte chunk headers.
            int jl = (json.Length + 3) & ~3, bl = (bin.Length + 3) & ~3;
            w.Write(Encoding.ASCII.GetBytes("glTF")); w.Write(2); w.Write(12 + 8 + jl + 8 + bl);
            // The JSON chunk is padded with spaces and the binary chunk with zeros, as the GLB
            // layout requires.
            w.Write(jl); w.Write(0x4E4F534A); w.Write(json); for (int i = json.Length; i < jl; i++) w.Write((byte)' ');
            w.Write(bl); w.Write(0x004E4942); w.Write(bin); for (int i = bin.Length; i < bl; i++) w.Write((byte)0);
            return ms.ToArray();
        }

        /// <summary>
        /// Overwrites any file of that name and returns its full path.
        /// </summary>
        public string Write(string dir, string name = "model.vrm")
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, Build());
            return path;
        }
    }
}
