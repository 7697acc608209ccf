/*
 * Defines the user-editable settings of a post-processing effect and the renderer that applies
 * them. The renderer copies the settings into a hidden shader's material properties, then draws
 * the source image through that shader into the destination with a single fullscreen blit. The
 * attribute places the effect before the rest of the post-processing stack.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The Range attributes only bound the inspector sliders, so values assigned from code reach the
/// shader unclamped.
/// </summary>
[Serializable]
[PostProcess(typeof(BWEffectRenderer), PostProcessEvent.BeforeStack, "VSeeFace/BWShader", true)]
public sealed class BWEffect : PostProcessEffectSettings
{
    [Tooltip("The background color with preserve alpha, otherwise the color of anything opaque.")]
    public ColorParameter color = new ColorParameter { value = Color.white };

    [Range(0.0f, 1.0f), Tooltip("Any pixels below this threshold will be passed through as black.")]
    public FloatParameter thresholdLow = new FloatParameter { value = 0.1f };

    [Range(0.0f, 1.0f), Tooltip("Any pixels above this threshold will be passed through as white.")]
    public FloatParameter thresholdHigh = new FloatParameter { value = 0.9f };

    [Range(3.0f, 60.0f), Tooltip("The size of a single color dot area.")]
    public FloatParameter areaSize = new FloatParameter { value = 4.0f };

    [Range(0.3f, 4.0f), Tooltip("A size factor applied to the dot within this area, allowing it to grow bigger or smaller.")]
    public FloatParameter dotSize = new FloatParameter { value = 1.75f };

    [Tooltip("If set to true, transparency will be copied from the input, otherwise dots will become opaque while the background becomes transparent.")]
    public BoolParameter preserveAlpha = new BoolParameter { value = true };
}

/// <summary>
/// Runs once per camera for each frame where the effect is enabled, reading the blended values
/// through the inherited settings field.
/// </summary>
public sealed class BWEffectRenderer : PostProcessEffectRenderer<BWEffect>
{
    public override void Render(PostProcessRenderContext context)
    {
        // The shader is looked up by name each frame. The property sheet cache returns the same
        // sheet for the same shader, so setting properties again every frame overwrites the
        // previous values.
        var sheet = context.propertySheets.Get(Shader.Find("Hidden/VSeeFace/BWShader"));
        sheet.properties.SetFloat("_ThresholdLow", settings.thresholdLow);
        sheet.properties.SetFloat("_ThresholdHigh", settings.thresholdHigh);
        sheet.properties.SetFloat("_AreaSize", settings.areaSize);
        sheet.properties.SetFloat("_DotSize", settings.dotSize);
        // The colour parameter converts to a Color and then to a Vector4 in r, g, b, a order.
        sheet.properties.SetVector("_Color", settings.color);
        // Shader properties have no bool type, so the flag is sent as 1 or 0.
        if (settings.preserveAlpha)
            sheet.properties.SetFloat("_PreserveAlpha",  1.0f);
        else
            sheet.properties.SetFloat("_PreserveAlpha", 0.0f);
        // Draws with pass 0 of the shader from the context's source into its destination.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
