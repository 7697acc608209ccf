// Stand-in for the engine's start-up calls of [RuntimeInitializeOnLoadMethod] static methods.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class RuntimeInitializer
    {
        /// <summary>Calls every static method marked [RuntimeInitializeOnLoadMethod] in the loaded assemblies; the player loop does this on the first frame of a scene.</summary>
        internal static void Run()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && m.GetParameters().Length == 0)
                            m.Invoke(null, null);
            }
        }
    }
}
