/*
 * Builds the camera rig and the Camera tab of the settings. It makes a main camera under an
 * anchor, a light under its own anchor, a disabled point camera, an in-memory post-processing
 * profile and a screenshot object, and passes one AlphaDilateCommandBuffer to many of their
 * components. The tab's controls go under Settings/Camera, which BuildSettings must already have
 * made. BuildPostProcessing builds controls by reflection over PostProcessingSetup, and
 * ParameterControl pushes the stored values back into those controls every frame.
 */
using System.Linq;
using System.Reflection;
using MadGoat.SSAA;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>Main camera with its anchor, light, post-processing, screenshot, and the camera panel's controls.</summary>
        static void BuildCamera(Transform canvas)
        {
            var anchor = new GameObject("CameraAnchor");
            anchor.transform.position = new Vector3(0f, 1.4f, 0f);
            var camGo = new GameObject("MainCamera", typeof(Camera), typeof(PostProcessLayer), typeof(AlphaDilateCommandBuffer), typeof(SpoutExport), typeof(MadGoatSSAA), typeof(UnityCapture), typeof(CameraManager), typeof(SetCameraOrientation));
            camGo.transform.SetParent(anchor.transform, false);
            // With the anchor at (0, 1.4, 0) and unrotated, this puts the camera at (0, 1.4, 1.5)
            // in world space.
            camGo.transform.localPosition = new Vector3(0f, 0f, 1.5f);
            var cam = camGo.GetComponent<Camera>();
            cam.backgroundColor = CameraManager.bgColor;
            cam.clearFlags = CameraClearFlags.SolidColor;
            var alphaDilate = camGo.GetComponent<AlphaDilateCommandBuffer>();
            var capture = camGo.GetComponent<UnityCapture>();
            capture.alphaDilateCommandBuffer = alphaDilate;
            // Capture starts disabled; the transparency and low latency controls below receive
            // this component.
            capture.enabled = false;
            var mouseCam = anchor.AddComponent<MouseCamera>();
            mouseCam.cameraAnchor = anchor.transform;
            mouseCam.cam = camGo.transform;
            mouseCam.alphaDilate = alphaDilate;

            var lightAnchor = new GameObject("LightAnchor");
            lightAnchor.transform.localEulerAngles = new Vector3(50f, -30f, 0f);
            var light = new GameObject("Light", typeof(Light)).GetComponent<Light>();
            light.transform.SetParent(lightAnchor.transform, false);
            var mouseLight = lightAnchor.AddComponent<MouseCamera>();
            mouseLight.cameraAnchor = lightAnchor.transform;
            mouseLight.cam = light.transform;
            // The same MouseCamera type drives the light anchor, set apart by ctrlKey; the
            // orientation component and the mirror toggle receive both.
            mouseLight.ctrlKey = true;
            mouseLight.alphaDilate = alphaDilate;
            var orientation = camGo.GetComponent<SetCameraOrientation>();
            orientation.mouseCamera = mouseCam;
            orientation.mouseLight = mouseLight;

            var pointCam = new GameObject("PointCamera", typeof(Camera), typeof(PointVisualizationCamera));
            // A disabled camera does not render by itself; the Screenshot object receives it as
            // cam2.
            pointCam.GetComponent<Camera>().enabled = false;
            pointCam.GetComponent<PointVisualizationCamera>().mainLight = light;

            // The volume and PostProcessingSetup share this single in-memory profile with its
            // eight effects.
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.AddSettings<Bloom>(); profile.AddSettings<AmbientOcclusion>(); profile.AddSettings<LensDistortion>(); profile.AddSettings<ChromaticAberration>();
            profile.AddSettings<ColorGrading>(); profile.AddSettings<Grain>(); profile.AddSettings<BWEffect>(); profile.AddSettings<DepthOfField>();
            var ppGo = new GameObject("PostProcessing", typeof(PostProcessVolume), typeof(PostProcessingSetup));
            ppGo.GetComponent<PostProcessVolume>().sharedProfile = profile;
            var pp = ppGo.GetComponent<PostProcessingSetup>();
            pp.layers = new[] { camGo.GetComponent<PostProcessLayer>() };
            pp.volume = ppGo.GetComponent<PostProcessVolume>();
            pp.profile = profile;
            pp.alphaDilate = alphaDilate;
            var manager = camGo.GetComponent<CameraManager>();
            manager.postProcessingSetup = pp;
            manager.postProcessResources = ScriptableObject.CreateInstance<PostProcessResources>();

            var shot = new GameObject("Screenshot", typeof(Screenshot)).GetComponent<Screenshot>();
            shot.canvas = canvas.gameObject;
            shot.alphaDilate = alphaDilate;
            shot.cam = cam;
            shot.cam2 = pointCam.GetComponent<Camera>();

            // Transform.Find reaches the panel even though Settings is inactive; if BuildSettings
            // has not run it returns null, and the groups below land at the scene root.
            var panel = canvas.Find("Settings/Camera");
            var view = UI("View", panel, typeof(VerticalLayoutGroup));
            Toggle(view.transform, "Orientation", "Rotate camera (portrait)").onValueChanged.AddListener(orientation.SetOrientation);
            var focal = Slider(view.transform, "FocalLength", 5f, 900f, 85f).gameObject.AddComponent<FocalLengthAdjust>();
            focal.mouseCamera = mouseCam;
            focal.mainCamera = cam;

            var lightPanel = UI("Light", panel, typeof(VerticalLayoutGroup)).transform;
            // The start values 0.975 and 1 are repeated as defaultValueF on the matching
            // IntensityAdjust below and must change together.
            var intensity = Slider(lightPanel, "Intensity", 0f, 2f, 0.975f);
            var ambient = Slider(lightPanel, "AmbientIntensity", 0f, 2f, 1f);
            var wheel = UI("ColorWheel", lightPanel, typeof(ColorWheelControl)).GetComponent<ColorWheelControl>();
            wheel.mainLight = light;
            wheel.intensity = intensity;
            // Unlike the main pair, the ambient wheel and its IntensityAdjust get no mainLight.
            var ambientWheel = UI("AmbientColorWheel", lightPanel, typeof(ColorWheelControl)).GetComponent<ColorWheelControl>();
            ambientWheel.intensity = ambient;
            var lightAdjust = intensity.gameObject.AddComponent<IntensityAdjust>();
            lightAdjust.mainLight = light;
            lightAdjust.colorWheelControl = wheel;
            lightAdjust.defaultValueF = 0.975f;
            var ambientAdjust = ambient.gameObject.AddComponent<IntensityAdjust>();
            ambientAdjust.colorWheelControl = ambientWheel;
            ambientAdjust.defaultValueF = 1f;
            var saveReset = UI("Rotation", lightPanel, typeof(LightSaveReset)).GetComponent<LightSaveReset>();
            saveReset.btnSave = Button(saveReset.transform, "Save", "Save light rotation");
            saveReset.btnReset = Button(saveReset.transform, "Reset", "Reset light rotation");
            saveReset.mouseLight = mouseLight;
            Toggle(lightPanel, "Shadows", "Shadows").gameObject.AddComponent<ToggleShadows>().mainLight = light;

            var image = UI("Image", panel, typeof(VerticalLayoutGroup)).transform;
            var mirror = Toggle(image, "MirrorImage", "Mirror image").gameObject.AddComponent<ToggleMirrorImage>();
            mirror.alphaDilate = alphaDilate;
            mirror.mouseCameras = new[] { mouseCam, mouseLight };
            var transparency = Button(image, "Transparency", "Transparent background").gameObject.AddComponent<ToggleAlphaDilate>();
            transparency.alphaDilate = alphaDilate;
            transparency.unityCapture = capture;
            transparency.cam = cam;
            var aa = Toggle(image, "AntiAlias", "Anti-aliasing").gameObject.AddComponent<ToggleAntiAlias>();
            // Option index follows this order: 0 is 16x and 3 is 2x.
            aa.dropdown = Dropdown(image, "AntiAliasQuality", "16x", "8x", "4x", "2x");
            aa.warning = UI("AntiAliasWarning", image);
            aa.warning.SetActive(false);
            Label(aa.warning.transform, "Text", "Supersampling is forced.");
            aa.madGoatSSAA = camGo.GetComponent<MadGoatSSAA>();
            aa.madGoatSSAA.enabled = false;
            BuildPostProcessing(image, pp);

            var virtualCam = UI("VirtualCamera", panel, typeof(VerticalLayoutGroup)).transform;
            Toggle(virtualCam, "VirtualCam", "Virtual camera");
            Toggle(virtualCam, "KeepEnabled", "Keep enabled");
            Toggle(virtualCam, "LowLatency", "Low latency").gameObject.AddComponent<ToggleLowLatency>().unityCapture = capture;
        }

        /// <summary>A control per parameter of the post-processing set (toggle for bools, slider over the field's range) and the reset buttons.</summary>
        static void BuildPostProcessing(Transform parent, PostProcessingSetup pp)
        {
            var panel = UI("PostProcessing", parent, typeof(VerticalLayoutGroup)).transform;
            // DeclaredOnly leaves out inherited fields. .NET promises no field order, so the
            // controls appear in whatever order reflection returns.
            foreach (var f in typeof(PostProcessingSetup).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                var range = f.GetCustomAttribute<RangeAttribute>();
                var name = f.Name;
                if (f.FieldType == typeof(bool) && name != "effectApplier" && name != "enabledPP")
                {
                    var t = Toggle(panel, name, name, pp.GetValueI(name) != 0);
                    // The toggle writes 1 or 0 as both the float and the int value.
                    t.onValueChanged.AddListener(on => pp.SetValue(name, on ? 1 : 0, on ? 1 : 0));
                    t.gameObject.AddComponent<ParameterControl>().Bind(pp, name);
                }
                else if (f.FieldType != typeof(bool) && (range != null || f.FieldType == typeof(float)))
                {
                    var s = Slider(panel, name, range != null ? range.min : 0.1f, range != null ? range.max : 100f, pp.GetValueF(name), f.FieldType == typeof(int));
                    s.onValueChanged.AddListener(v => pp.SetValue(name, v, (int)v));
                    s.gameObject.AddComponent<ParameterControl>().Bind(pp, name);
                }
            }
            // GetMethods also returns public static and inherited methods. Each one whose name
            // starts with Reset gets a button that invokes it with the single argument true, so
            // each must take exactly one bool-compatible parameter or Invoke throws on click.
            foreach (var m in typeof(PostProcessingSetup).GetMethods().Where(m => m.Name.StartsWith("Reset")))
                Button(panel, m.Name, "Reset").onClick.AddListener(() => m.Invoke(pp, new object[] { true }));
        }
    }

    /// <summary>Shows a parameter's current value on its toggle, dropdown or slider (after loading and resets) and gives sliders their default.</summary>
    public class ParameterControl : MonoBehaviour, IDefaultableFloat
    {
        /// <summary>
        /// Filled only by Bind. LateUpdate dereferences set, so Bind must run before the first
        /// frame, as BuildPostProcessing does right after AddComponent.
        /// </summary>
        VSeeFaceParameterSet set;
        string parameter;

        public void Bind(VSeeFaceParameterSet set, string parameter) { this.set = set; this.parameter = parameter; }
        public float GetDefault() { return set.GetDefaultF(parameter); }

        /// <summary>
        /// Running after Update, this shows values changed by loading or a reset in the same frame.
        /// The WithoutNotify setters keep this refresh from firing listeners that would write the
        /// value back.
        /// </summary>
        void LateUpdate()
        {
            var toggle = GetComponent<Toggle>();
            var dropdown = GetComponent<Dropdown>();
            // The checks go toggle, then dropdown, then slider; an object with none of the three
            // throws a null reference on the slider line.
            if (toggle != null) toggle.SetIsOnWithoutNotify(set.GetValueI(parameter) != 0);
            else if (dropdown != null) dropdown.SetValueWithoutNotify(set.GetValueI(parameter));
            else GetComponent<Slider>().SetValueWithoutNotify(set.GetValueF(parameter));
        }
    }
}
