/*
 * Records one blend shape's weight over time into a curve, then stretches, thins and writes that
 * curve into a clip as a SkinnedMeshRenderer property. SetKeyframe collects samples, SetLoopFrame
 * optionally closes the loop, and SetCurves finishes the bake.
 */
using UnityEngine;

namespace RootMotion {
	[System.Serializable]
	public class BakerBlendShape  
	{
		public AnimationCurve curve;
		
		private string propertyName;
		private string meshPath;

		public BakerBlendShape(string meshPath, string blendShapeName) {
			this.meshPath = meshPath;
			// Unity animates blend shape weights through properties named with this prefix.
			propertyName = "blendShape." + blendShapeName;
			Reset();
		}

		public void MultiplyLength(AnimationCurve curve, float mlp) {
			Keyframe[] keyframes = curve.keys;
			// Only times scale: a key at 0.5 with mlp 2 moves to 1.0 and keeps its weight.
			for (int i = 0; i < keyframes.Length; i++) keyframes[i].time *= mlp;
			curve.keys = keyframes;
		}

		public void SetCurves(ref AnimationClip clip, float maxError, float lengthMlp) {
			// This changes the stored curve in place, so calling SetCurves again stretches it
			// again.
			MultiplyLength(curve, lengthMlp);
			
			BakerUtilities.ReduceKeyframes(curve, maxError);
			clip.SetCurve(meshPath, typeof(SkinnedMeshRenderer), propertyName, curve);
		}
		
		public void Reset() {
			curve = new AnimationCurve();
		}

		public void SetKeyframe(float time, float weight) {
			curve.AddKey(time, weight);
		}

		public void SetLoopFrame(float time) {
			BakerUtilities.SetLoopFrame(time, curve);
		}
		
	}
}
