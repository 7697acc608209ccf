// Stand-in for the FinalIK package's Baker utilities: keyframe reduction within an error and the loop frame of a curve.
using System.Collections.Generic;
using UnityEngine;

namespace RootMotion
{
    public static class BakerUtilities
    {
        /// <summary>Drops every key that the straight line between the kept keys around it passes within maxError of; first and last stay.</summary>
        public static void ReduceKeyframes(AnimationCurve curve, float maxError)
        {
            var keys = curve.keys;
            if (keys.Length < 3) return;
            var kept = new List<Keyframe> { keys[0] };
            int anchor = 0;
            for (int next = 2; next < keys.Length; next++)
            {
                for (int i = anchor + 1; i < next; i++)
                {
                    float t = (keys[i].time - keys[anchor].time) / (keys[next].time - keys[anchor].time);
                    if (Mathf.Abs(Mathf.Lerp(keys[anchor].value, keys[next].value, t) - keys[i].value) > maxError)
                    {
                        anchor = next - 1;
                        kept.Add(keys[anchor]);
                        break;
                    }
                }
            }
            kept.Add(keys[keys.Length - 1]);
            curve.keys = kept.ToArray();
        }

        /// <summary>Closes the loop: the curve gets a key at time with the first key's value, replacing one already there.</summary>
        public static void SetLoopFrame(float time, AnimationCurve curve)
        {
            var keys = curve.keys;
            if (keys.Length == 0) return;
            var list = new List<Keyframe>(keys);
            list.RemoveAll(k => k.time == time);
            list.Add(new Keyframe(time, keys[0].value));
            curve.keys = list.ToArray();
        }
    }
}
