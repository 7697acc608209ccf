// Stand-in for the engine's animator controllers: the clips a controller holds and an override controller's clip pairs; nothing is played.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    /// <summary>A controller that plays other clips in place of its base controller's, matched by clip.</summary>
    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        RuntimeAnimatorController controller;

        /// <summary>Setting a new base controller drops the overrides of clips that it does not hold.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                var clips = new List<AnimationClip>(value != null ? value.animationClips : new AnimationClip[0]);
                overrides.RemoveAll(p => !clips.Contains(p.Key));
                animationClips = clips.ToArray();
            }
        }

        public int overridesCount { get { return overrides.Count; } }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            list.Clear();
            list.AddRange(overrides);
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            foreach (var pair in list)
            {
                overrides.RemoveAll(p => p.Key == pair.Key);
                if (pair.Value != null)
                    overrides.Add(pair);
            }
        }
    }
}
