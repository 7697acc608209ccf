// Stand-in for the VRM package's side of .vsfavatar bundles: registers with the engine stand-in's AssetBundle a loader that reads the bundle file as a VRM model.
using UnityEngine;

namespace VRM
{
    static class VsfAvatarBundle
    {
        [RuntimeInitializeOnLoadMethod]
        static void Register()
        {
            AssetBundle.modelLoader = path => new VRMImporterContext(new VRMData(new UniGLTF.GlbFileParser(path).Parse())).Load().Root;
        }
    }
}
