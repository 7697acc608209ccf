/*
 * Builds one PlayableGraph per avatar in Start and then drives it every frame from expression
 * values. The graph's layer mixer stacks the avatar's original animator controller and humanoid
 * clips on layer 1, non-humanoid clips on layer 2 and a masked jaw clip on layer 3. Update merges
 * expression weights from vrmDriver and the VRMBlendShapeProxy and sets the weight of each clip
 * mapped to an expression. It then gives the controller whatever humanoid weight the clips leave
 * and lowers VRIK's position weight for clips flagged disableIK. Start must run before Update,
 * since Update relies on the graph, proxy and ik it fills in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using VRM;

namespace VSeeFace
{
    public class CustomAnimations : MonoBehaviour
    {
        public OpenSeeVRMDriver vrmDriver;
        public VSF_Animations vsfanimations;
        public PlayableGraph graph;
        public AnimationClip jawAnimation;
        public AvatarMask jawMask;
        
        private VSF_Animations oldVsfanimations;
        /// <summary>
        /// Maps each blendshape key to the index of the first animation pair whose blendshapeName
        /// matches it; filled by CacheAnimations.
        /// </summary>
        private Dictionary<BlendShapeKey, int> animationMap;
        private AnimationMixerPlayable mixer;
        private AnimationMixerPlayable humanoidMixer;
        private AnimationLayerMixerPlayable layerMixer;
        private VRMBlendShapeProxy proxy;
        /// <summary>
        /// Parallel to vsfanimations.animations: entry i holds the mixer and input index that clip
        /// i was connected to; entries for null clips stay default and are never looked up, since
        /// CacheAnimations skips null clips too.
        /// </summary>
        private KeyValuePair<AnimationMixerPlayable, int>[] animationToGraph;
        AnimatorControllerPlayable controller;
        private VRIK ik;

        [Range(0f, 1f)]
        public float debugWeight = 1f;
        
        void Start()
        {
            Animator animator = GetComponent<Animator>();

            animationMap = new Dictionary<BlendShapeKey, int>();

            graph = PlayableGraph.Create("Avatar Animation " + UnityEngine.Random.Range(0, 1000000));

            var output = AnimationPlayableOutput.Create(graph, "BaseOutput", animator);
            
            // Input 0 is never connected here; layer 1 carries humanoid motion, layer 2 generic
            // curves and layer 3 the jaw clip.
            layerMixer = AnimationLayerMixerPlayable.Create(graph, 4); // additional layer for jaw
            // The generic mixer starts with no inputs and the humanoid mixer with one, reserved
            // for the controller; both grow by one input per clip in the loop below.
            mixer = AnimationMixerPlayable.Create(graph, 0, false);
            humanoidMixer = AnimationMixerPlayable.Create(graph, 1, false);

            vsfanimations = GetComponent<VSF_Animations>();

            // the full animation set for the avatar
            var pairs = vsfanimations != null ? vsfanimations.animations : new VSF_Animations.BlendshapeAnimPair[0];
            animationToGraph = new KeyValuePair<AnimationMixerPlayable, int>[pairs.Length];
            int genericInput = 0;
            int humanoidInput = 0;

            // keep humanoid animation in order to preserve the rest of the avatar (like fingers) while
            // expressions are being played
            controller = AnimatorControllerPlayable.Create(graph, animator.runtimeAnimatorController);
            // Read before the controller is detached and the graph starts, so it can be restored
            // after graph.Play().
            float armAngle = animator.GetFloat("ArmAngle");
            graph.Connect(controller, 0, humanoidMixer, 0);
            humanoidMixer.SetInputWeight(0, 1f);
            // From here the controller runs only as input 0 of humanoidMixer rather than directly
            // on the Animator.
            animator.runtimeAnimatorController = null;
            
            // Clip inputs on humanoidMixer therefore start at index 1.
            humanoidInput++;
            

            for (int i = 0; i < pairs.Length; i++)
            {
                AnimationClip clip = pairs[i].animation;
                if (clip == null) continue;

                // convert animation clip into playable
                var clipPlayable = AnimationClipPlayable.Create(graph, clip);
                clipPlayable.SetApplyFootIK(false); // tends to mess with poses, turn off
                
                // Humanoid clips go to humanoidMixer, all others to mixer, each taking the next
                // free input at weight 0 until its expression is active. For pairs [humanoid,
                // generic, humanoid] that gives humanoidMixer inputs 1 and 2 and mixer input 0.
                if(clip.humanMotion)
                {
                    humanoidMixer.SetInputCount(humanoidInput + 1);
                    humanoidMixer.ConnectInput(humanoidInput, clipPlayable, 0);
                    humanoidMixer.SetInputWeight(humanoidInput, 0f);

                    animationToGraph[i] = new KeyValuePair<AnimationMixerPlayable, int>(humanoidMixer, humanoidInput);

                    humanoidInput++;
                }
                else
                {
                    mixer.SetInputCount(genericInput + 1);
                    mixer.ConnectInput(genericInput, clipPlayable, 0);
                    mixer.SetInputWeight(genericInput, 0f);

                    animationToGraph[i] = new KeyValuePair<AnimationMixerPlayable, int>(mixer, genericInput);

                    genericInput++;
                }
            }

            graph.Connect(humanoidMixer, 0, layerMixer, 1);
            layerMixer.SetInputWeight(1, 1f); // always play humanoid lower layer
            
            graph.Connect(mixer, 0, layerMixer, 2); // blendshapes layer
            layerMixer.SetInputWeight(2, 1f);
            
            var jawPlayable = AnimationClipPlayable.Create(graph, jawAnimation);
            graph.Connect(jawPlayable, 0, layerMixer, 3);
            // build the layer mask
            layerMixer.SetLayerMaskFromAvatarMask(3, jawMask);
            layerMixer.SetInputWeight(3, 0f); // play when needed
            
            output.SetSourcePlayable(layerMixer);
            graph.Play();
            
            // playing the animation resets some properties, so re-set them
            animator.SetFloat("ArmAngle", armAngle);

            proxy = GetComponent<VRMBlendShapeProxy>();
            ik = GetComponent<VRIK>();
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on the first enable, while graph is still the default
            // struct and not valid, so the check keeps Play from being called on it.
            if (graph.IsValid())
            {
                graph.Play();
            }
        }

        private void OnDisable()
        {
            if (graph.IsValid())
            {
                graph.Stop();
            }
        }

        private void OnDestroy()
        {
            graph.Destroy();
        }

        /// <summary>
        /// Creates a lookup dictionary for avatar blendshapes and avatar-provided animations.
        /// Usually this would be called only when animations have been changed.
        /// </summary>
        private void CacheAnimations()
        {
            animationMap.Clear();
            foreach (BlendShapeClip clip in proxy.BlendShapeAvatar.Clips)
            {
                if (clip == null)
                    continue;

                BlendShapeKey key = BlendShapeKey.CreateFromClip(clip);
                
                for (int i = 0; i < vsfanimations.animations.Length; i++)
                {
                    // The ContainsKey check keeps the first matching pair: if pairs 2 and 5 both
                    // name the same blendshape, the key maps to 2.
                    if (vsfanimations.animations[i].animation != null && CompareKey(key, vsfanimations.animations[i].blendshapeName) &&
                        !animationMap.ContainsKey(key))
                    {
                        animationMap.Add(key, i);
                    }
                }
            }
        }

        void Update()
        {
            if (vsfanimations != null)
            {
                // first merge the expression values from this script and from VRM script
                // this still relies on the ordering relationship between OpenSeeVRMExpression and this,
                // unfortunately
                var proxyValues = proxy.GetValues();
                var values = vrmDriver.enabledExpressions;
                // Keeps the larger value per key, so a driver value of 0.3 and a proxy value of
                // 0.8 give 0.8; keys only the proxy has are added.
                foreach (var pair in proxyValues)
                {
                    if (values.ContainsKey(pair.Key))
                    {
                        values[pair.Key] = Mathf.Max(values[pair.Key], pair.Value);
                    }
                    else
                    {
                        values[pair.Key] = pair.Value;
                    }
                }

                // Reference comparison; oldVsfanimations starts null, so the cache is built on the
                // first Update and rebuilt whenever a different VSF_Animations is assigned.
                if (oldVsfanimations != vsfanimations)
                {
                    CacheAnimations();
                    oldVsfanimations = vsfanimations;
                }


                float ikWeight = 0f;
                
                foreach (var pair in values)
                {
                    // check if we have a cached animation
                    // if not keep going, we don't want to crash
                    if (!animationMap.ContainsKey(pair.Key)) 
                        continue;

                    int animationIndex = animationMap[pair.Key];

                    // Reads the weight set on an earlier frame; the block below writes the new
                    // value only when it differs, and when the old weight was exactly 0 it rewinds
                    // the clip to time 0 so a newly switched-on clip starts from its beginning.
                    float current = animationToGraph[animationIndex].Key.GetInputWeight(animationToGraph[animationIndex].Value);

                    // Sums this frame's weights. Clips at 0.6 and 0.7 give 1.3, which clamps IK
                    // to 0.
                    if (vsfanimations.animations[animationIndex].disableIK)
                        ikWeight += pair.Value;

                    // current blendshape value does not match avatar animation
                    if (pair.Value != current)
                    {
                        // update the value
                        animationToGraph[animationIndex].Key.SetInputWeight(animationToGraph[animationIndex].Value, pair.Value);

                        // reset if animation is being disabled
                        if (current == 0)
                        {
                            ((AnimationClipPlayable)animationToGraph[animationIndex].Key.GetInput(animationToGraph[animationIndex].Value))
                                 .SetTime(0);
                        }
                    }
                }

                // normalize humanoid animation weight
                float humanoidWeight = 0f;
                // Index 0 is the controller, so only clip inputs are summed; clips at 0.4 and 0.3
                // leave the controller 0.3.
                for (int i = 1; i < humanoidMixer.GetInputCount(); i++)
                {
                    humanoidWeight += humanoidMixer.GetInputWeight(i);
                }

                humanoidMixer.SetInputWeight(0, 1f - humanoidWeight); // backup animation

                // Only expressions with a mapped clip count toward ikWeight; one disableIK clip at
                // 0.6 leaves the IK position weight at 0.4.
                ik.solver.SetIKPositionWeight(Mathf.Clamp01(1f - ikWeight));
            }
        }

        /// <summary>
        /// Unknown presets match by clip name, others by the preset's enum name, ignoring case, so
        /// preset Joy matches "joy" or "JOY".
        /// </summary>
        private bool CompareKey(BlendShapeKey key, string stringKey)
        {
            if (key.Preset == BlendShapePreset.Unknown)
            {
                return String.Equals(key.Name, stringKey, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return String.Equals(key.Preset.ToString(), stringKey, StringComparison.OrdinalIgnoreCase);
            }            
        }
    }
}
