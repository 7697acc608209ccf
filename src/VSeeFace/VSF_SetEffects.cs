/*
 * Lets avatars carry post-processing overrides. Each effect subclass only adds public fields with
 * its values and default settings, and none changes behaviour, so they all share the base class's
 * registration and per-frame Apply call. Register hands a component the applier and an id, and
 * from then on its LateUpdate asks that applier to apply that id every frame. Nothing happens
 * before registration.
 */
using UnityEngine;

namespace VSeeFace
{
	/// <summary>
	/// Takes the values of a registered effect override into the post-processing profile.
	/// </summary>
	public interface IEffectApplier
	{
		/// <summary>
		/// Receives the id given to Register.
		/// </summary>
		void Apply(int id);
	}

	/// <summary>
	/// An avatar component that overrides a post-processing effect while its model is loaded.
	/// </summary>
	public interface IEffectOverride
	{
		void Register(IEffectApplier applier, int id);
	}

	/// <summary>
	/// Once registered, asks the applier every frame while enabled to apply its values; in
	/// LateUpdate, so that they win over the user's post-processing values pushed in Update.
	/// </summary>
	public abstract class VSF_SetEffect : MonoBehaviour, IEffectOverride
	{
		/// <summary>
		/// Null until Register; until then LateUpdate does nothing.
		/// </summary>
		IEffectApplier applier;
		int id;

		/// <summary>
		/// Calling again replaces the earlier applier and id.
		/// </summary>
		public void Register(IEffectApplier applier, int id)
		{
			this.applier = applier;
			this.id = id;
		}

		void LateUpdate()
		{
			if (applier != null)
				applier.Apply(id);
		}
	}

	public class VSF_SetEffectAmbientOcclusion : VSF_SetEffect
	{
		public bool enabledAmbientOcclusion = true;
		public float ambientOcclusionIntensity = 0.5f;
		public float ambientOcclusionRadius = 0.25f;
		public Color ambientOcclusionColor = Color.black;
		/// <summary>
		/// Range only limits the inspector slider to 0..4; code can still set other values.
		/// </summary>
		[Range(0, 4)] public int ambientOcclusionQuality = 2;
	}

	public class VSF_SetEffectBloom : VSF_SetEffect
	{
		public bool enabledBloom = true;
		public bool bloomFixAlpha = true;
		public float bloomIntensity = 1f;
		public float bloomThreshold = 1f;
		public float bloomDiffusion = 7f;
		public Color bloomColor = Color.white;
		public float bloomColorIntensity = 1f;
		public float bloomAlpha = 1f;
	}

	public class VSF_SetEffectChromaticAberration : VSF_SetEffect
	{
		public bool enabledChromaticAberration = true;
		public float chromaticAberrationIntensity = 0.5f;
	}

	public class VSF_SetEffectColorGrading : VSF_SetEffect
	{
		public bool enabledColorGrading = true;
		/// <summary>
		/// The colour grading values default to 0, unlike most other effect values here.
		/// </summary>
		public float colorGradingTemperature;
		public float colorGradingTint;
		public float colorGradingHue;
		public float colorGradingSaturation;
		public float colorGradingBrightness;
		public float colorGradingContrast;
	}

	public class VSF_SetEffectGrain : VSF_SetEffect
	{
		public bool enabledGrain = true;
		public bool grainFixAlpha = true;
		public bool grainColored = true;
		public float grainIntensity = 0.5f;
		public float grainSize = 1f;
		public float grainLuminanceContribution = 0.8f;
		public float grainAlpha = 1f;
	}

	public class VSF_SetEffectHalftone : VSF_SetEffect
	{
		public bool enabledDot = true;
		public Color dotColor = Color.black;
		public float dotThresholdLow = 0.2f;
		public float dotThresholdHigh = 0.8f;
		public float dotAreaSize = 4f;
		public float dotDotSize = 2f;
		public bool dotPreserveAlpha = true;
	}

	public class VSF_SetEffectLensDistortion : VSF_SetEffect
	{
		public bool enabledLensDistortion = true;
		public float lensDistortionIntensity = 20f;
		public float lensDistortionXMultiplier = 1f;
		public float lensDistortionYMultiplier = 1f;
		public float lensDistortionCenterX;
		public float lensDistortionCenterY;
		public float lensDistortionScale = 1f;
	}

	public class VSF_SetEffectDepthOfField : VSF_SetEffect
	{
		public bool enabledDepthOfField = true;
		public float dofFocusDistance = 2f;
		public float dofAperture = 5.6f;
		public float dofFocalLength = 50f;
		/// <summary>
		/// Range only limits the inspector slider to 0..3.
		/// </summary>
		[Range(0, 3)] public int dofMaxBlurSize = 1;
	}
}
