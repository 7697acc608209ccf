// Stand-in for the VRM package's blendshape parts: presets, keys, clips, the clip set and the proxy that applies weights.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public enum BlendShapePreset
    {
        Unknown, Neutral, A, I, U, E, O, Blink, Joy, Angry, Sorrow, Fun, LookUp, LookDown, LookLeft, LookRight, Blink_L, Blink_R
    }

    /// <summary>A preset, or a name for Unknown clips; names compare without case.</summary>
    public partial struct BlendShapeKey : IEquatable<BlendShapeKey>
    {
        public readonly string Name;
        public readonly BlendShapePreset Preset;

        public BlendShapeKey(BlendShapePreset preset) : this(preset.ToString(), preset) { }
        public BlendShapeKey(string name, BlendShapePreset preset = BlendShapePreset.Unknown)
        {
            Name = preset == BlendShapePreset.Unknown ? name : preset.ToString();
            Preset = preset;
        }

        public static BlendShapeKey CreateFromPreset(BlendShapePreset preset) { return new BlendShapeKey(preset); }
        public static BlendShapeKey CreateUnknown(string name) { return new BlendShapeKey(name); }
        public static BlendShapeKey CreateFromClip(BlendShapeClip clip) { return new BlendShapeKey(clip.BlendShapeName, clip.Preset); }

        public bool Equals(BlendShapeKey other) { return Preset == other.Preset && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase); }
        public override bool Equals(object obj) { return obj is BlendShapeKey k && Equals(k); }
        public override int GetHashCode() { return (Name ?? "").ToUpperInvariant().GetHashCode() ^ (int)Preset; }
        public override string ToString() { return Name; }
    }

    [Serializable]
    public partial struct BlendShapeBinding
    {
        public string RelativePath;
        public int Index;
        public float Weight;
    }

    public partial class BlendShapeClip : ScriptableObject
    {
        public string BlendShapeName = "";
        public BlendShapePreset Preset;
        public BlendShapeBinding[] Values = new BlendShapeBinding[0];
        public bool IsBinary;
    }

    public partial class BlendShapeAvatar : ScriptableObject
    {
        public List<BlendShapeClip> Clips = new List<BlendShapeClip>();

        public BlendShapeClip GetClip(BlendShapeKey key)
        {
            return Clips.Find(c => BlendShapeKey.CreateFromClip(c).Equals(key));
        }
    }

    /// <summary>Keeps a weight per clip; Apply writes each clip's weight times its bindings to the renderers below.</summary>
    public partial class VRMBlendShapeProxy : MonoBehaviour
    {
        public BlendShapeAvatar BlendShapeAvatar;
        readonly Dictionary<BlendShapeKey, float> values = new Dictionary<BlendShapeKey, float>();
        readonly Dictionary<BlendShapeKey, float> pending = new Dictionary<BlendShapeKey, float>();

        /// <summary>The applied weights, for the console's inspect.</summary>
        public string Weights { get { return string.Join(", ", System.Linq.Enumerable.Select(values, p => p.Key + " " + p.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))); } }

        public float GetValue(BlendShapeKey key) { return values.TryGetValue(key, out var v) ? v : 0f; }
        public IEnumerable<KeyValuePair<BlendShapeKey, float>> GetValues() { return values; }

        public void AccumulateValue(BlendShapeKey key, float value)
        {
            pending[key] = (pending.TryGetValue(key, out var v) ? v : 0f) + value;
        }

        public void ImmediatelySetValue(BlendShapeKey key, float value)
        {
            pending[key] = value;
            Apply();
        }

        public void Apply()
        {
            foreach (var p in pending) values[p.Key] = p.Value;
            pending.Clear();
            if (BlendShapeAvatar == null) return;
            var weights = new Dictionary<(SkinnedMeshRenderer, int), float>();
            foreach (var clip in BlendShapeAvatar.Clips)
            {
                // IsBinary is ignored here, so a binary clip passes on its weight unchanged, while
                // VRM rounds a binary clip's weight to 0 or 1 first.
                float w = GetValue(BlendShapeKey.CreateFromClip(clip));
                foreach (var b in clip.Values)
                {
                    var t = transform.Find(b.RelativePath);
                    var r = t != null ? t.GetComponent<SkinnedMeshRenderer>() : null;
                    if (r == null) continue;
                    weights.TryGetValue((r, b.Index), out var sum);
                    weights[(r, b.Index)] = BlendShapeAccumulationConfig.useMaxAccumulation ? Mathf.Max(sum, b.Weight * w) : sum + b.Weight * w;
                }
            }
            foreach (var p in weights) p.Key.Item1.SetBlendShapeWeight(p.Key.Item2, Mathf.Min(p.Value, 100f));
        }
    }
}
