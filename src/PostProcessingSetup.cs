/*
 * Copies a set of user-editable post-processing parameters into a Unity post-processing profile,
 * its volume and its camera layers, and delays saving them until edits stop. Each Reset method
 * restores one effect group's defaults and, when asked, applies and saves them at once.
 * SetDefaults runs all of them without applying. NotifyChange is the one place where fields reach
 * the renderer: it derives enabledPP, switches the volume and layers, caches each effect's
 * settings object and copies the values across. It also arms a counter that FixedUpdate uses to
 * call SaveBindings after a quiet period.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessingSetup : VSeeFaceParameterSet, ISettingInit
{
    /// <summary>
    /// NotifyChange overwrites this from the other flags, so setting it directly lasts only until
    /// the next NotifyChange.
    /// </summary>
    public bool enabledPP = true;
    public bool enabledSMAA = true;

    /// <summary>
    /// NotifyChange iterates this array and gives every layer the same enabled state and
    /// antialiasing mode, so it must be assigned and hold no null entries.
    /// </summary>
    public PostProcessLayer[] layers;
    public PostProcessVolume volume;
    public PostProcessProfile profile;
    /// <summary>
    /// NotifyChange forwards rescuePixels to this component on every call, so it must be assigned
    /// before the first call.
    /// </summary>
    public AlphaDilateCommandBuffer alphaDilate;
    public bool enabledCursed;
    public bool rescuePixels;
    /// <summary>
    /// Keeps post-processing running even when no effect and no SMAA is selected.
    /// </summary>
    public bool effectApplier;

    /// <summary>
    /// This and the other private effect fields cache objects taken from profile by the first
    /// NotifyChange that finds them null; later calls reuse the same objects.
    /// </summary>
    private Bloom bloom;

    [Header("Bloom")]
    public bool enabledBloom;
    public bool bloomFixAlpha = true;
    [Range(0f, 2f)]
    public float bloomIntensity = 0.5f;
    [Range(0f, 2f)]
    public float bloomThreshold = 1f;
    [Range(0f, 10f)]
    public float bloomDiffusion = 8f;
    [Range(0.00f, 1f)]
    public float bloomColorR = 0.57f;
    [Range(0.00f, 1f)]
    public float bloomColorG = 0.33f;
    [Range(0.00f, 1f)]
    public float bloomColorB = 0.33f;
    [Range(0f, 16f)]
    public float bloomColorIntensity = 3f;
    [Range(0.5f, 4f)]
    public float bloomAlpha = 1f;

    private AmbientOcclusion ambientOcclusion;

    [Header("Ambient occlusion")]
    public bool enabledAmbientOcclusion;
    [Range(0f, 4f)]
    public float ambientOcclusionIntensity = 0.1f;
    [Range(0f, 0.5f)]
    public float ambientOcclusionRadius = 0.25f;
    /// <summary>
    /// Used as an index into a five-entry quality table in NotifyChange, so it has to stay between
    /// 0 and 4.
    /// </summary>
    [Range(0f, 4f)]
    public int ambientOcclusionQuality = 3;
    [Range(0f, 1f)]
    public float ambientOcclusionColorR = 0f;
    [Range(0f, 1f)]
    public float ambientOcclusionColorG = 0f;
    [Range(0f, 1f)]
    public float ambientOcclusionColorB = 0f;

    private LensDistortion lensDistortion;

    [Header("Lens distortion")]
    public bool enabledLensDistortion;
    [Range(-100f, 100f)]
    public float lensDistortionIntensity = 71f;
    [Range(0f, 1f)]
    public float lensDistortionXMultiplier = 1f;
    [Range(0f, 1f)]
    public float lensDistortionYMultiplier = 1f;
    [Range(-1f, 1f)]
    public float lensDistortionCenterX;
    [Range(-1f, 1f)]
    public float lensDistortionCenterY;
    [Range(0.01f, 5f)]
    public float lensDistortionScale = 1f;

    private ChromaticAberration chromaticAberration;

    [Header("Chromatic aberration")]
    public bool enabledChromaticAberration;
    [Range(0f, 1f)]
    public float chromaticAberrationIntensity = 0.609f;

    private ColorGrading colorGrading;

    [Header("Color grading")]
    public bool enabledColorGrading;
    [Range(-100f, 100f)]
    public float colorGradingTemperature = 0f;
    [Range(-100f, 100f)]
    public float colorGradingTint = 0f;
    [Range(-180f, 180f)]
    public float colorGradingHue = 0f;
    [Range(-100f, 100f)]
    public float colorGradingSaturation = 0f;
    [Range(-100f, 100f)]
    public float colorGradingBrightness = 0f;
    [Range(-100f, 100f)]
    public float colorGradingContrast = 0f;

    private Grain grain;

    [Header("Grain")]
    public bool enabledGrain;
    public bool grainFixAlpha = false;
    public bool grainColored;
    [Range(0f, 1f)]
    public float grainIntensity = 1f;
    [Range(0.3f, 3f)]
    public float grainSize = 1f;
    [Range(0f, 1f)]
    public float grainLuminanceContribution = 0.8f;
    [Range(0.5f, 16f)]
    public float grainAlpha = 4f;

    private BWEffect dot;

    [Header("Dot effect")]
    public bool enabledDot;
    [Range(0f, 1f)]
    public float dotColorR = 1f;
    [Range(0f, 1f)]
    public float dotColorG = 1f;
    [Range(0f, 1f)]
    public float dotColorB = 1f;
    [Range(0f, 1f), Tooltip("Any pixels below this threshold will be passed through as black.")]
    public float dotThresholdLow = 0.1f;
    [Range(0f, 1f), Tooltip("Any pixels above this threshold will be passed through as white.")]
    public float dotThresholdHigh = 0.9f;
    [Range(3f, 60f), Tooltip("The size of a single color dot area.")]
    public float dotAreaSize = 4f;
    [Range(0.3f, 4f), Tooltip("A size factor applied to the dot within this area, allowing it to grow bigger or smaller.")]
    public float dotDotSize = 1.75f;
    [Tooltip("If set to true, transparency will be copied from the input, otherwise dots will become opaque while the background becomes transparent.")]
    public bool dotPreserveAlpha = true;

    private DepthOfField dof;

    [Header("Depth of Field effect")]
    public bool enabledDoF;
    [Min(0.1f), Tooltip("Distance to the point of focus.")]
    public float dofDistance = 1.95f;
    [Range(0.05f, 32f), Tooltip("Ratio of aperture (known as f-stop or f-number). The smaller the value is, the shallower the depth of field is.")]
    public float dofAperture = 3.5f;
    [Range(1f, 300f), Tooltip("Distance between the lens and the film. The larger the value is, the shallower the depth of field is.")]
    public float dofFocalLength = 145f;
    /// <summary>
    /// Used as an index into a four-entry kernel table in NotifyChange, so only 0 to 3 are valid.
    /// </summary>
    [Range(0, 3)]
    public int dofMaxBlurSize = 3;

    /// <summary>
    /// changed and count together delay saving: NotifyChange sets changed and zeroes count, and
    /// FixedUpdate counts up from there.
    /// </summary>
    private bool changed;
    private int count;

    /// <summary>
    /// Set by the first SettingInit so InitBindings runs once; Start also reads it to decide
    /// whether to switch the volume off.
    /// </summary>
    private bool settingInitDone;

    /// <summary>
    /// Restores the bloom fields. With notify false, only the fields change, so a caller can reset
    /// several groups and apply them once.
    /// </summary>
    public void ResetBloom(bool notify)
    {
        bloomFixAlpha = true;
        bloomAlpha = 1f;
        bloomIntensity = 0.5f;
        bloomThreshold = 1f;
        bloomDiffusion = 8f;
        bloomColorR = 0.57f;
        bloomColorG = 0.33f;
        bloomColorB = 0.33f;
        bloomColorIntensity = 3f;

        // Applies to the renderer and saves right away instead of waiting for FixedUpdate; the
        // other Reset methods repeat this pattern.
        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    public void ResetAmbientOcclusion(bool notify)
    {
        ambientOcclusionIntensity = 0.1f;
        ambientOcclusionRadius = 0.25f;
        ambientOcclusionQuality = 3;
        ambientOcclusionColorR = 0;
        ambientOcclusionColorG = 0;
        ambientOcclusionColorB = 0;

        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    public void ResetLensDistortion(bool notify)
    {
        lensDistortionIntensity = 71;
        lensDistortionXMultiplier = 1;
        lensDistortionYMultiplier = 1;
        lensDistortionCenterX = 0;
        lensDistortionCenterY = 0;
        lensDistortionScale = 1;

        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    public void ResetChromaticAberration(bool notify)
    {
        chromaticAberrationIntensity = 0.609f;

        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    public void ResetColorGrading(bool notify)
    {
        colorGradingTemperature = 0;
        colorGradingTint = 0;
        colorGradingHue = 0;
        colorGradingSaturation = 0;
        colorGradingBrightness = 0;
        colorGradingContrast = 0;

        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    public void ResetGrain(bool notify)
    {
        grainFixAlpha = false;
        grainAlpha = 4f;
        grainColored = false;
        grainIntensity = 1f;
        grainSize = 1f;
        grainLuminanceContribution = 0.8f;

        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    public void ResetDot(bool notify)
    {
        dotColorR = 1f;
        dotColorG = 1f;
        dotColorB = 1f;
        dotThresholdLow = 0.1f;
        dotThresholdHigh = 0.9f;
        dotAreaSize = 4f;
        dotDotSize = 1.75f;
        dotPreserveAlpha = true;

        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    public void ResetDoF(bool notify)
    {
        dofDistance = 1.95f;
        dofAperture = 3.5f;
        dofFocalLength = 145;
        dofMaxBlurSize = 3;

        if (notify)
        {
            NotifyChange();
            SaveBindings();
        }
    }

    /// <summary>
    /// Only resets field values and never calls NotifyChange, so the profile keeps its old values
    /// until something calls NotifyChange.
    /// </summary>
    public override void SetDefaults()
    {
        ResetBloom(false);
        ResetAmbientOcclusion(false);
        ResetLensDistortion(false);
        ResetChromaticAberration(false);
        ResetColorGrading(false);
        ResetGrain(false);
        ResetDot(false);
        ResetDoF(false);
    }

    public override void NotifyChange()
    {
        // Post-processing stays on while any effect or SMAA is requested, or while effectApplier
        // is set.
        enabledPP = enabledSMAA || enabledBloom || enabledAmbientOcclusion || enabledLensDistortion || enabledChromaticAberration || enabledColorGrading || enabledGrain || enabledDot || enabledDoF || effectApplier;
        // The volume and every layer follow the same flag, so all post-processing switches on or
        // off together.
        volume.enabled = enabledPP;
        foreach (PostProcessLayer layer in layers)
        {
            layer.enabled = enabledPP;
            // With SMAA off, each layer's antialiasing mode is set to None rather than left
            // unchanged.
            if (enabledSMAA)
            {
                layer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
            }
            else
            {
                layer.antialiasingMode = PostProcessLayer.Antialiasing.None;
            }
        }

        alphaDilate.SetRescuePixels(rescuePixels);

        if (bloom == null)
        {
            // Later lookups are skipped because the cached object is reused. The same lazy fetch
            // repeats for each effect below.
            bloom = profile.GetSetting<Bloom>();
        }
        // The active flag turns the effect on or off without touching its stored values, so
        // settings survive being switched off.
        bloom.active = enabledBloom;
        bloom.fixAlpha.value = bloomFixAlpha;
        bloom.intensity.value = bloomIntensity;
        bloom.threshold.value = bloomThreshold;
        bloom.diffusion.value = bloomDiffusion;
        // Unity's Color times float scales all four channels. With defaults (0.57, 0.33, 0.33, 1)
        // * 3 this gives (1.71, 0.99, 0.99, 3).
        bloom.color.value = new Color(bloomColorR, bloomColorG, bloomColorB, 1f) * bloomColorIntensity;
        bloom.bloomAlpha.value = bloomAlpha;

        if (ambientOcclusion == null)
        {
            ambientOcclusion = profile.GetSetting<AmbientOcclusion>();
        }
        ambientOcclusion.active = enabledAmbientOcclusion;
        ambientOcclusion.intensity.value = ambientOcclusionIntensity;
        ambientOcclusion.radius.value = ambientOcclusionRadius;
        ambientOcclusion.color.value = new Color(ambientOcclusionColorR, ambientOcclusionColorG, ambientOcclusionColorB, 1f);
        AmbientOcclusionQuality[] ambientOcclusionQualities = new AmbientOcclusionQuality[] { AmbientOcclusionQuality.Lowest, AmbientOcclusionQuality.Low, AmbientOcclusionQuality.Medium, AmbientOcclusionQuality.High, AmbientOcclusionQuality.Ultra };
        // The int field picks an enum member by position. For example, the default 3 selects High
        // and 0 selects Lowest.
        ambientOcclusion.quality.value = ambientOcclusionQualities[ambientOcclusionQuality];

        if (lensDistortion == null)
        {
            lensDistortion = profile.GetSetting<LensDistortion>();
        }
        lensDistortion.active = enabledLensDistortion;
        lensDistortion.intensity.value = lensDistortionIntensity;
        lensDistortion.intensityX.value = lensDistortionXMultiplier;
        lensDistortion.intensityY.value = lensDistortionYMultiplier;
        lensDistortion.centerX.value = lensDistortionCenterX;
        lensDistortion.centerY.value = lensDistortionCenterY;
        lensDistortion.scale.value = lensDistortionScale;

        if (chromaticAberration == null)
        {
            chromaticAberration = profile.GetSetting<ChromaticAberration>();
        }
        chromaticAberration.active = enabledChromaticAberration;
        chromaticAberration.intensity.value = chromaticAberrationIntensity;

        if (colorGrading == null)
        {
            colorGrading = profile.GetSetting<ColorGrading>();
        }
        colorGrading.active = enabledColorGrading;
        colorGrading.temperature.value = colorGradingTemperature;
        colorGrading.tint.value = colorGradingTint;
        colorGrading.hueShift.value = colorGradingHue;
        colorGrading.saturation.value = colorGradingSaturation;
        colorGrading.brightness.value = colorGradingBrightness;
        colorGrading.contrast.value = colorGradingContrast;

        if (grain == null)
        {
            grain = profile.GetSetting<Grain>();
        }
        grain.active = enabledGrain;
        grain.fixAlpha.value = grainFixAlpha;
        grain.colored.value = grainColored;
        grain.intensity.value = grainIntensity;
        grain.size.value = grainSize;
        grain.lumContrib.value = grainLuminanceContribution;
        grain.grainAlpha.value = grainAlpha;

        if (dot == null)
        {
            dot = profile.GetSetting<BWEffect>();
        }
        dot.active = enabledDot;
        dot.color.value = new Color(dotColorR, dotColorG, dotColorB, 1f);
        dot.thresholdLow.value = dotThresholdLow;
        dot.thresholdHigh.value = dotThresholdHigh;
        dot.areaSize.value = dotAreaSize;
        dot.dotSize.value = dotDotSize;
        dot.preserveAlpha.value = dotPreserveAlpha;

        if (dof == null)
        {
            dof = profile.GetSetting<DepthOfField>();
        }
        dof.active = enabledDoF;
        dof.focusDistance.value = dofDistance;
        dof.aperture.value = dofAperture;
        dof.focalLength.value = dofFocalLength;
        KernelSize[] kernelSizes = new KernelSize[] { KernelSize.Small, KernelSize.Medium, KernelSize.Large, KernelSize.VeryLarge };
        // The default 3 maps to VeryLarge and 0 maps to Small.
        dof.kernelSize.value = kernelSizes[dofMaxBlurSize];

        // Each call restarts the wait, so a burst of edits leads to a single SaveBindings after
        // the last one.
        changed = true;
        count = 0;
    }

    private void Start()
    {
        // Until SettingInit has run, the volume stays off. A later NotifyChange switches it back
        // on through enabledPP.
        if (!settingInitDone)
        {
            volume.enabled = false;
        }
    }

    public void SettingInit()
    {
        // Repeat calls return early, so bindings are initialised only once.
        if (settingInitDone) return;
        settingInitDone = true;
        InitBindings();
    }

    private void FixedUpdate()
    {
        if (!changed)
        {
            return;
        }
        // Counting from 0 after NotifyChange, count reaches 61 on the 61st fixed step. The 62nd
        // step with no new change then saves and clears changed.
        if (count > 60)
        {
            SaveBindings();
            changed = false;
            return;
        }
        count++;
    }
}
