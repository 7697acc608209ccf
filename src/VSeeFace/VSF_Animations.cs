using System;
using UnityEngine;

namespace VSeeFace
{
    /// <summary>
    /// Avatar SDK component: animation clips that play as expressions, each named by the blendshape
    /// clip (preset or custom name) whose weight drives it.
    /// </summary>
    public class VSF_Animations : MonoBehaviour
    {
        [Serializable]
        public class BlendshapeAnimPair
        {
            public string blendshapeName;
            public AnimationClip animation;
            /// <summary>While this plays, the body IK gives way by its weight.</summary>
            public bool disableIK;
        }

        public BlendshapeAnimPair[] animations = new BlendshapeAnimPair[0];
    }
}
