// Stand-in for the engine's asset bundles: a .vsfavatar file here is a VRM file, and its "VSFAvatar" asset is that model, made by the loader that the VRM stand-in registers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        /// <summary>Turns a model file into a game object; the VRM stand-in sets it.</summary>
        public static Func<string, GameObject> modelLoader;
        static readonly HashSet<string> open = new HashSet<string>();
        static GameObject holder;
        string path;
        GameObject model;

        /// <summary>Null for a missing file or one whose bundle is still loaded, as in the engine.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            var full = Path.GetFullPath(path);
            if (!File.Exists(full) || !open.Add(full))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle { path = full, name = Path.GetFileName(path) };
        }

        /// <summary>The model as a template: an active object under an inactive holder, so that copies of it are active.</summary>
        public T LoadAsset<T>(string assetName) where T : Object
        {
            if (assetName != "VSFAvatar" || typeof(T) != typeof(GameObject) || modelLoader == null)
                return null;
            if (model == null)
            {
                if (holder == null)
                {
                    holder = new GameObject("AssetBundles");
                    holder.SetActive(false);
                }
                model = modelLoader(path);
                model.transform.SetParent(holder.transform, false);
                model.SetActive(true);
            }
            return model as T;
        }

        /// <summary>Closes the bundle; objects made from it stay either way, the template goes.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            open.Remove(path);
            if (model != null)
                DestroyImmediate(model);
            model = null;
        }
    }

    public static partial class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    /// <summary>Reflection probe: kept for its on/off state; nothing is drawn.</summary>
    public partial class ReflectionProbe : Behaviour { }
}

namespace UnityEngine.Video
{
    /// <summary>Video player: nothing is played.</summary>
    public partial class VideoPlayer : Behaviour { }
}
