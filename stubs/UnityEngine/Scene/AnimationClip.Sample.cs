// Stand-in for the engine's AnimationClip frame rate, humanoid flag and SampleAnimation: the clip's curves applied to the object at a time.
namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float frameRate { get; set; } = 60f;
        public bool humanMotion { get; set; }

        /// <summary>Sets each bound property under go to its curve's value: transform local position and rotation components, and renderer blendshapes ("blendShape.Name").</summary>
        public void SampleAnimation(GameObject go, float time)
        {
            foreach (var binding in curveBindings)
            {
                var parts = binding.Key.Split('|');
                var target = parts[0] == "" ? go.transform : go.transform.Find(parts[0]);
                if (target == null) continue;
                float value = binding.Value.Evaluate(time);
                string property = parts[2];
                int axis = "xyzw".IndexOf(property[property.Length - 1]);
                if (property.StartsWith("blendShape.") && target.GetComponent<SkinnedMeshRenderer>() is SkinnedMeshRenderer renderer && renderer.sharedMesh != null)
                    renderer.SetBlendShapeWeight(renderer.sharedMesh.GetBlendShapeIndex(property.Substring(11)), value);
                else if (property.StartsWith("m_LocalPosition."))
                {
                    var p = target.localPosition;
                    p[axis] = value;
                    target.localPosition = p;
                }
                else if (property.StartsWith("m_LocalRotation."))
                {
                    var q = target.localRotation;
                    q[axis] = value;
                    target.localRotation = q;
                }
            }
        }
    }
}
