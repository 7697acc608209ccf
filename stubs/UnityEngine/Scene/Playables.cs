// Stand-in for the engine's Playables and animation playables: a graph of nodes that hold their inputs, weights and times; nothing is evaluated.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    public partial class AvatarMask : Object { }
}

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        class State { public string name; public bool playing; public readonly List<Playable> nodes = new List<Playable>(); }
        State state;

        public static PlayableGraph Create(string name) { return new PlayableGraph { state = new State { name = name } }; }
        public bool IsValid() { return state != null; }
        public void Play() { if (state != null) state.playing = true; }
        public void Stop() { if (state != null) state.playing = false; }
        /// <summary>
        /// This clears only this copy of the struct. Other copies keep the same state and still
        /// report IsValid, whereas in Unity destroying a graph invalidates every handle to it.
        /// </summary>
        public void Destroy() { state = null; }
        internal T Add<T>(T node) where T : Playable { state.nodes.Add(node); return node; }

        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            if (destination.GetInputCount() <= destinationInputPort) destination.SetInputCount(destinationInputPort + 1);
            return destination.ConnectInput(destinationInputPort, source, sourceOutputPort);
        }
    }

    /// <summary>
    /// A class here, so a reference can be null, whereas in Unity Playable is a struct handle.
    /// </summary>
    public class Playable
    {
        readonly List<Playable> inputs = new List<Playable>();
        readonly List<float> weights = new List<float>();
        double time;

        public int GetInputCount() { return inputs.Count; }
        public void SetInputCount(int count)
        {
            while (inputs.Count > count) { inputs.RemoveAt(inputs.Count - 1); weights.RemoveAt(weights.Count - 1); }
            while (inputs.Count < count) { inputs.Add(null); weights.Add(0f); }
        }
        public bool ConnectInput(int inputIndex, Playable source, int sourceOutputIndex)
        {
            if (inputIndex >= inputs.Count || inputs[inputIndex] != null) return false;
            inputs[inputIndex] = source;
            return true;
        }
        public Playable GetInput(int inputIndex) { return inputs[inputIndex]; }
        public void SetInputWeight(int inputIndex, float weight) { weights[inputIndex] = weight; }
        public float GetInputWeight(int inputIndex) { return weights[inputIndex]; }
        public void SetTime(double value) { time = value; }
    }
}

namespace UnityEngine.Animations
{
    public class AnimationMixerPlayable : Playable
    {
        /// <summary>
        /// normalizeWeights is ignored, unlike Unity, where it makes the mixer normalise its input
        /// weights.
        /// </summary>
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0, bool normalizeWeights = false)
        {
            var mixer = graph.Add(new AnimationMixerPlayable());
            mixer.SetInputCount(inputCount);
            return mixer;
        }
    }

    public class AnimationLayerMixerPlayable : Playable
    {
        readonly Dictionary<uint, AvatarMask> masks = new Dictionary<uint, AvatarMask>();

        public static AnimationLayerMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            var mixer = graph.Add(new AnimationLayerMixerPlayable());
            mixer.SetInputCount(inputCount);
            return mixer;
        }
        public void SetLayerMaskFromAvatarMask(uint layerIndex, AvatarMask mask) { masks[layerIndex] = mask; }
    }

    public class AnimationClipPlayable : Playable
    {
        public AnimationClip clip { get; private set; }
        public bool applyFootIK { get; private set; } = true;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) { return graph.Add(new AnimationClipPlayable { clip = clip }); }
        public void SetApplyFootIK(bool value) { applyFootIK = value; }
    }

    public class AnimatorControllerPlayable : Playable
    {
        public RuntimeAnimatorController controller { get; private set; }

        public static AnimatorControllerPlayable Create(PlayableGraph graph, RuntimeAnimatorController controller) { return graph.Add(new AnimatorControllerPlayable { controller = controller }); }
    }

    public struct AnimationPlayableOutput
    {
        public Animator target;
        Playable source;

        /// <summary>
        /// The graph and name are ignored, so the output is not registered in any graph as it is in
        /// Unity.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) { return new AnimationPlayableOutput { target = target }; }
        public void SetSourcePlayable(Playable value) { source = value; }
    }
}
