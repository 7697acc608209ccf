// Stand-in for the VRM package's side of .vsfavatar bundles: registers with the engine stand-in's AssetBundle a loader that reads the
// bundle file as a VRM model, with the components that a bundle carries serialized. The format: a glTF node's "extras" may hold
// "components", a list of { "type": "<full type name>", "fields": { ... } }. Each is added to that node's object (a top-level node's,
// one that no other node lists as a child, to the model's root) and its public fields are set from "fields" as JsonUtility reads
// them: numbers, bools, strings, vectors and colours as objects of their fields, arrays, and an AnimationClip as { "name": "..." }.
// A type that does not exist is logged and skipped.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

namespace VRM
{
    static class VsfAvatarBundle
    {
        [RuntimeInitializeOnLoadMethod]
        static void Register()
        {
            AssetBundle.modelLoader = path =>
            {
                var data = new VRMData(new UniGLTF.GlbFileParser(path).Parse());
                var instance = new VRMImporterContext(data).Load();
                var nodes = data.Data.Json["nodes"] as JsonArray ?? new JsonArray();
                for (int i = 0; i < nodes.Count; i++)
                {
                    foreach (var entry in nodes[i]["extras"]?["components"] as JsonArray ?? new JsonArray())
                    {
                        var name = (string)entry["type"];
                        var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null && typeof(Component).IsAssignableFrom(t));
                        if (type == null)
                        {
                            Debug.LogWarning("The bundle " + path + " names a component type that does not exist, skipped: " + name);
                            continue;
                        }
                        var node = instance.Nodes[i];
                        var component = (node.parent == instance.transform ? instance.gameObject : node.gameObject).AddComponent(type);
                        if (entry["fields"] != null)
                            JsonUtility.FromJsonOverwrite(entry["fields"].ToJsonString(), component);
                    }
                }
                return instance.Root;
            };
        }
    }
}
