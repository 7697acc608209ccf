// Stand-in for the post-processing stack package: layers, volumes, profiles and effect settings
// hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public partial class ParameterOverride<T>
    {
        public T value;
        public static implicit operator T(ParameterOverride<T> p) { return p.value; }
        public override string ToString() { return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
    }
    public sealed partial class FloatParameter : ParameterOverride<float> { }
    public sealed partial class BoolParameter : ParameterOverride<bool> { }
    public sealed partial class ColorParameter : ParameterOverride<Color> { public static implicit operator Vector4(ColorParameter p) { return p.value; } }

    public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }
    public enum KernelSize { Small, Medium, Large, VeryLarge }

    public partial class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed partial class Bloom : PostProcessEffectSettings
    {
        public BoolParameter fixAlpha = new BoolParameter();
        public FloatParameter intensity = new FloatParameter(), threshold = new FloatParameter(), diffusion = new FloatParameter(), bloomAlpha = new FloatParameter();
        public ColorParameter color = new ColorParameter();
    }
    public sealed partial class AmbientOcclusion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter(), radius = new FloatParameter();
        public ColorParameter color = new ColorParameter();
        public ParameterOverride<AmbientOcclusionQuality> quality = new ParameterOverride<AmbientOcclusionQuality>();
    }
    public sealed partial class LensDistortion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter(), intensityX = new FloatParameter(), intensityY = new FloatParameter(), centerX = new FloatParameter(), centerY = new FloatParameter(), scale = new FloatParameter();
    }
    public sealed partial class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }
    public sealed partial class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter temperature = new FloatParameter(), tint = new FloatParameter(), hueShift = new FloatParameter(), saturation = new FloatParameter(), brightness = new FloatParameter(), contrast = new FloatParameter();
    }
    public sealed partial class Grain : PostProcessEffectSettings
    {
        public BoolParameter fixAlpha = new BoolParameter(), colored = new BoolParameter();
        public FloatParameter intensity = new FloatParameter(), size = new FloatParameter(), lumContrib = new FloatParameter(), grainAlpha = new FloatParameter();
    }
    public sealed partial class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter(), aperture = new FloatParameter(), focalLength = new FloatParameter();
        public ParameterOverride<KernelSize> kernelSize = new ParameterOverride<KernelSize>();
    }

    public sealed partial class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        /// <summary>
        /// Adding a type that is already in the profile adds a second entry here, and GetSetting
        /// returns only the first; the package throws an InvalidOperationException instead.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings, new() { var s = new T(); settings.Add(s); return s; }
        public T GetSetting<T>() where T : PostProcessEffectSettings { return settings.OfType<T>().FirstOrDefault(); }
    }

    public sealed partial class PostProcessResources : ScriptableObject { }

    public sealed partial class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
    }

    public sealed partial class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public sealed partial class SubpixelMorphologicalAntialiasing { public enum Quality { Low, Medium, High } public Quality quality = Quality.High; }

        public Antialiasing antialiasingMode;
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public bool stopNaNPropagation;
        public int volumeLayer;
        public Transform volumeTrigger;
        public PostProcessResources resources;
        /// <summary>
        /// Only stores the resources here, while the package's Init also sets up the layer's
        /// rendering state.
        /// </summary>
        public void Init(PostProcessResources resources) { this.resources = resources; }
    }

    public enum PostProcessEvent { BeforeTransparent, BeforeStack, AfterStack }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class PostProcessAttribute : Attribute
    {
        public readonly Type renderer; public readonly PostProcessEvent eventType; public readonly string menuItem; public readonly bool allowInSceneView;
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true) { this.renderer = renderer; this.eventType = eventType; this.menuItem = menuItem; this.allowInSceneView = allowInSceneView; }
    }

    public sealed partial class PropertySheet { public readonly MaterialPropertyBlock properties = new MaterialPropertyBlock(); }
    public sealed partial class PropertySheetFactory
    {
        readonly Dictionary<string, PropertySheet> sheets = new Dictionary<string, PropertySheet>();
        /// <summary>
        /// Sheets are keyed by shader name here, so two shaders with the same name share one sheet,
        /// and a null shader gets a sheet under an empty key; the package keys sheets by the shader
        /// itself and throws an ArgumentException for a null shader.
        /// </summary>
        public PropertySheet Get(Shader shader) { var key = shader != null ? shader.name : ""; return sheets.TryGetValue(key, out var s) ? s : sheets[key] = new PropertySheet(); }
    }
    public sealed partial class PostProcessRenderContext
    {
        public PropertySheetFactory propertySheets = new PropertySheetFactory();
        public object command;
        public RenderTexture source, destination;
    }

    public abstract partial class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings;
        public abstract void Render(PostProcessRenderContext context);
    }

    public static partial class RuntimeUtilities
    {
        /// <summary>Plain: the source is copied; the sheet's shader is not run.</summary>
        public static void BlitFullscreenTriangle(object cmd, RenderTexture source, RenderTexture destination, PropertySheet sheet, int pass) { Graphics.Blit(source, destination); }
    }
}
