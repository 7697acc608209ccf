// Stand-in for the engine's AnimationClip: frame rate, humanoid flag and sampling onto an object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float frameRate { get; set; } = 60f;
        public bool humanMotion { get; set; }
        /// <summary>What the clip animates: each applies its curves' values at a time to the object sampled; filled where curves are set.</summary>
        public readonly List<Action<GameObject, float>> samplers = new List<Action<GameObject, float>>();

        public void SampleAnimation(GameObject go, float time)
        {
            foreach (var sampler in samplers) sampler(go, time);
        }
    }
}
