/*
 * Lets effect override components on the loaded avatar change the shared post-processing profile.
 * Start caches the profile's effect settings from ppSetup and builds two index-to-enum tables.
 * ApplyChanges then searches the avatar for IEffectOverride components, registers each one with
 * this applier and its array index, sets ppSetup.effectApplier when at least one exists, and
 * notifies the setup. Apply takes such an index and copies that override's values into the
 * matching profile setting. Once Apply has run, Update notifies ppSetup every frame. Start must
 * have run before Apply, because the cached settings and tables are only filled there.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;
using VSeeFace;
using Glitchers;
using Intersect;
using UniHumanoid;

public class PPEffectApplier : MonoBehaviour, IEffectApplier, IAvatarProperty, ISettingInit
{
    /// <summary>
    /// Provides the profile in Start, receives the effectApplier flag, and is notified after
    /// registration and on every frame once an override has been applied.
    /// </summary>
    public PostProcessingSetup ppSetup;
    public AvatarLoader avatarLoader;

    private PostProcessProfile profile;
    /// <summary>
    /// Holds the current avatar's overrides. A position in this array is the id handed to Register
    /// and later given to Apply.
    /// </summary>
    IEffectOverride[] overrides;
    private Bloom bloom;
    private AmbientOcclusion ambientOcclusion;
    private LensDistortion lensDistortion;
    private ChromaticAberration chromaticAberration;
    private ColorGrading colorGrading;
    private Grain grain;
    /// <summary>
    /// Cached BWEffect setting. The halftone override writes into it.
    /// </summary>
    private BWEffect dot;
    private DepthOfField dof;
    /// <summary>
    /// Maps an override's integer quality 0 to 4 onto Lowest through Ultra. Any other value throws
    /// IndexOutOfRangeException in Apply.
    /// </summary>
    private AmbientOcclusionQuality[] ambientOcclusionQualities;
    /// <summary>
    /// Maps an override's integer blur size 0 to 3 onto Small through VeryLarge.
    /// </summary>
    private KernelSize[] dofKernelSize;

    private bool applied;

    public void SettingInit()
	{

	}

	public void ApplyChanges()
	{
		GameObject model = avatarLoader.avatar;
		// Reset first so an avatar with no overrides leaves the flag false; it only becomes true
		// when at least one override exists. So does applied, so the setup's values are pushed and
		// saved as usual again once no override applies.
		ppSetup.effectApplier = false;
		applied = false;
		// The search result can be null, so it is checked before the array is rebuilt.
		List<IEffectOverride> foundOverrides = FindInterfaces.Find<IEffectOverride>(model);
        if (foundOverrides != null)
        {
            overrides = foundOverrides.ToArray();
            if (overrides.Length > 0)
            {
                ppSetup.effectApplier = true;
            }
            for (int i = 0; i < overrides.Length; i++)
            {
                // Register receives the same index i that Apply later uses to look the override up
                // in overrides.
                overrides[i].Register(this, i);
            }
        }
		// Runs after the flag has been updated, so the setup sees whether an override is present
		// for this avatar.
		ppSetup.NotifyChange();
	}

	public void Apply(int id)
	{
        // id must be a valid index into the current overrides array. A null entry skips every
        // copy, but applied is still set below.
        IEffectOverride effectOverride = overrides[id];
        if (effectOverride != null)
        {
            // Only the first type that matches is applied. Each override type writes only its own
            // profile setting and leaves the others unchanged.
            if (effectOverride is VSF_SetEffectAmbientOcclusion vsf_SetEffectAmbientOcclusion)
		    {
				ambientOcclusion.active = vsf_SetEffectAmbientOcclusion.enabledAmbientOcclusion;
				ambientOcclusion.intensity.value = vsf_SetEffectAmbientOcclusion.ambientOcclusionIntensity;
				ambientOcclusion.radius.value = vsf_SetEffectAmbientOcclusion.ambientOcclusionRadius;
				// The override's alpha is dropped and replaced by 1.
				ambientOcclusion.color.value = new Color(vsf_SetEffectAmbientOcclusion.ambientOcclusionColor.r, vsf_SetEffectAmbientOcclusion.ambientOcclusionColor.g, vsf_SetEffectAmbientOcclusion.ambientOcclusionColor.b, 1f);
                ambientOcclusion.quality.value = ambientOcclusionQualities[vsf_SetEffectAmbientOcclusion.ambientOcclusionQuality];
			}
			else if (effectOverride is VSF_SetEffectBloom vsf_SetEffectBloom)
			{
				bloom.active = vsf_SetEffectBloom.enabledBloom;
				bloom.fixAlpha.value = vsf_SetEffectBloom.bloomFixAlpha;
				bloom.intensity.value = vsf_SetEffectBloom.bloomIntensity;
				bloom.threshold.value = vsf_SetEffectBloom.bloomThreshold;
				bloom.diffusion.value = vsf_SetEffectBloom.bloomDiffusion;
				// Color times a float scales all four channels. For example, color (1, 0.5, 0)
				// with intensity 2 gives (2, 1, 0, 2).
				bloom.color.value = new Color(vsf_SetEffectBloom.bloomColor.r, vsf_SetEffectBloom.bloomColor.g, vsf_SetEffectBloom.bloomColor.b, 1f) * vsf_SetEffectBloom.bloomColorIntensity;
				bloom.bloomAlpha.value = vsf_SetEffectBloom.bloomAlpha;
			}
			else if (effectOverride is VSF_SetEffectChromaticAberration vsf_SetEffectChromaticAberration)
			{
				chromaticAberration.active = vsf_SetEffectChromaticAberration.enabledChromaticAberration;
				chromaticAberration.intensity.value = vsf_SetEffectChromaticAberration.chromaticAberrationIntensity;
			}
			else if (effectOverride is VSF_SetEffectColorGrading vsf_SetEffectColorGrading)
			{
				colorGrading.active = vsf_SetEffectColorGrading.enabledColorGrading;
				colorGrading.temperature.value = vsf_SetEffectColorGrading.colorGradingTemperature;
				colorGrading.tint.value = vsf_SetEffectColorGrading.colorGradingTint;
				colorGrading.hueShift.value = vsf_SetEffectColorGrading.colorGradingHue;
				colorGrading.saturation.value = vsf_SetEffectColorGrading.colorGradingSaturation;
				colorGrading.brightness.value = vsf_SetEffectColorGrading.colorGradingBrightness;
				colorGrading.contrast.value = vsf_SetEffectColorGrading.colorGradingContrast;
			}
			else if (effectOverride is VSF_SetEffectGrain vsf_SetEffectGrain)
			{
				grain.active = vsf_SetEffectGrain.enabledGrain;
				grain.fixAlpha.value = vsf_SetEffectGrain.grainFixAlpha;
				grain.colored.value = vsf_SetEffectGrain.grainColored;
				grain.intensity.value = vsf_SetEffectGrain.grainIntensity;
				grain.size.value = vsf_SetEffectGrain.grainSize;
				grain.lumContrib.value = vsf_SetEffectGrain.grainLuminanceContribution;
				grain.grainAlpha.value = vsf_SetEffectGrain.grainAlpha;
			}
			else if (effectOverride is VSF_SetEffectHalftone vsf_SetEffectHalftone)
			{
				dot.active = vsf_SetEffectHalftone.enabledDot;
				// As with ambient occlusion, the override's alpha is replaced by 1.
				dot.color.value = new Color(vsf_SetEffectHalftone.dotColor.r, vsf_SetEffectHalftone.dotColor.g, vsf_SetEffectHalftone.dotColor.b, 1f);
				dot.thresholdLow.value = vsf_SetEffectHalftone.dotThresholdLow;
				dot.thresholdHigh.value = vsf_SetEffectHalftone.dotThresholdHigh;
				dot.areaSize.value = vsf_SetEffectHalftone.dotAreaSize;
				dot.dotSize.value = vsf_SetEffectHalftone.dotDotSize;
				dot.preserveAlpha.value = vsf_SetEffectHalftone.dotPreserveAlpha;
			}
			else if (effectOverride is VSF_SetEffectLensDistortion vsf_SetEffectLensDistortion)
			{
				lensDistortion.active = vsf_SetEffectLensDistortion.enabledLensDistortion;
				lensDistortion.intensity.value = vsf_SetEffectLensDistortion.lensDistortionIntensity;
				lensDistortion.intensityX.value = vsf_SetEffectLensDistortion.lensDistortionXMultiplier;
				lensDistortion.intensityY.value = vsf_SetEffectLensDistortion.lensDistortionYMultiplier;
				lensDistortion.centerX.value = vsf_SetEffectLensDistortion.lensDistortionCenterX;
				lensDistortion.centerY.value = vsf_SetEffectLensDistortion.lensDistortionCenterY;
				lensDistortion.scale.value = vsf_SetEffectLensDistortion.lensDistortionScale;
			}
            else if (effectOverride is VSF_SetEffectDepthOfField vsf_SetEffectDepthOfField)
            {
				dof.active = vsf_SetEffectDepthOfField.enabledDepthOfField;
				dof.focusDistance.value = vsf_SetEffectDepthOfField.dofFocusDistance;
				dof.aperture.value = vsf_SetEffectDepthOfField.dofAperture;
				dof.focalLength.value = vsf_SetEffectDepthOfField.dofFocalLength;
				// dofMaxBlurSize must be 0 to 3, for example 2 gives KernelSize.Large.
				dof.kernelSize.value = dofKernelSize[vsf_SetEffectDepthOfField.dofMaxBlurSize];
            }
        }
        // Once an override of the current avatar has been applied, Update keeps notifying the setup
        // on every frame.
        applied = true;
    }

	void Update()
	{
		if (applied)
        {
            // Keeps pushing the override-driven profile values to the setup while overrides are in
            // effect.
            ppSetup.NotifyChange();
        }
	}

	void Start()
    {
        // Apply writes through these cached references, so the changes land directly in the
        // setup's profile object.
        profile = ppSetup.profile;
        ambientOcclusion = profile.GetSetting<AmbientOcclusion>();
        bloom = profile.GetSetting<Bloom>();
        chromaticAberration = profile.GetSetting<ChromaticAberration>();
        colorGrading = profile.GetSetting<ColorGrading>();
        grain = profile.GetSetting<Grain>();
        dot = profile.GetSetting<BWEffect>();
        lensDistortion = profile.GetSetting<LensDistortion>();
        dof = profile.GetSetting<DepthOfField>();

        ambientOcclusionQualities = new AmbientOcclusionQuality[] { AmbientOcclusionQuality.Lowest, AmbientOcclusionQuality.Low, AmbientOcclusionQuality.Medium, AmbientOcclusionQuality.High, AmbientOcclusionQuality.Ultra };
        dofKernelSize = new KernelSize[] { KernelSize.Small, KernelSize.Medium, KernelSize.Large, KernelSize.VeryLarge };
    }
}
