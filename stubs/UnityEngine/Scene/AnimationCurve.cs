// Stand-in for the engine's AnimationCurve, Keyframe and AnimationClip.SetCurve: keys evaluated linearly, curves kept per binding.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public partial class AnimationCurve
    {
        readonly List<Keyframe> list = new List<Keyframe>();

        /// <summary>A copy of the keys, sorted by time; setting it replaces them.</summary>
        public Keyframe[] keys
        {
            get { return list.ToArray(); }
            set { list.Clear(); list.AddRange(value); list.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public int length { get { return list.Count; } }

        /// <summary>Adds a key in time order; -1 when a key already sits at that time.</summary>
        public int AddKey(float time, float value)
        {
            int i = list.FindIndex(k => k.time >= time);
            if (i >= 0 && list[i].time == time) return -1;
            if (i < 0) i = list.Count;
            list.Insert(i, new Keyframe(time, value));
            return i;
        }

        public float Evaluate(float time)
        {
            if (list.Count == 0) return 0f;
            if (time <= list[0].time) return list[0].value;
            for (int i = 1; i < list.Count; i++)
                if (time <= list[i].time)
                    return Mathf.Lerp(list[i - 1].value, list[i].value, (time - list[i - 1].time) / (list[i].time - list[i - 1].time));
            return list[list.Count - 1].value;
        }
    }

    public partial class AnimationClip
    {
        /// <summary>The curves set on the clip, by "path|type|property".</summary>
        public readonly Dictionary<string, AnimationCurve> curveBindings = new Dictionary<string, AnimationCurve>();

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            string key = relativePath + "|" + type.Name + "|" + propertyName;
            if (curve == null) curveBindings.Remove(key);
            else curveBindings[key] = curve;
        }
    }
}
