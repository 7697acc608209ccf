// Stand-in for the Glitchers FindInterfaces helper: every component in the scene that is or
// implements a type, inactive objects included.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Glitchers
{
    public static partial class FindInterfaces
    {
        public static List<T> Find<T>()
        {
            return Find<T>(null);
        }

        /// <summary>Under root, or in the whole scene when root is null.</summary>
        public static List<T> Find<T>(GameObject root)
        {
            // The Prefabs root holds the prefab templates, which are assets in the engine, not scene objects.
            var roots = root != null ? new[] { root } : PlayerLoop.SceneRoots.Where(r => r.name != "Prefabs");
            return roots.SelectMany(r => r.GetComponentsInChildren<T>(true)).ToList();
        }
    }
}
