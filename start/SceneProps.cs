/*
 * Builds the prop system. An inactive Prefabs container holds the templates given to PropManager
 * and PropWindow: a Prop with an unlit transparent quad, a 100x100 prop image and a library entry
 * with a thumbnail and a delete button. A full-screen container receives prop images, and a hidden
 * drag hint goes to the manager. The PropSettings window is wired to the manager's base settings,
 * and its private control fields are filled by reflection. A MeshRaycaster with a disabled camera
 * and a surface-ID shader comes last.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>The prop manager with its prefabs, the image library window, the prop settings window, the drag hint and the avatar pick.</summary>
        static void BuildProps(Transform canvas)
        {
            // An existing Prefabs object is reused if PlayerConsole.Find returns one. Deactivating
            // it keeps the templates under it from running Awake, Start or Update.
            var prefabs = (PlayerConsole.Find("Prefabs") ?? new GameObject("Prefabs")).transform;
            prefabs.gameObject.SetActive(false);
            var manager = new GameObject("PropManager", typeof(PropManager)).GetComponent<PropManager>();
            var prop = new GameObject("Prop");
            prop.transform.SetParent(prefabs, false);
            prop.AddComponent<Prop>();
            var quad = new GameObject("Quad", typeof(MeshFilter), typeof(MeshRenderer));
            quad.transform.SetParent(prop.transform, false);
            quad.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent"));
            manager.propPrefab = prop;
            var image = UI("PropImage", prefabs, typeof(RawImage), typeof(PropImage));
            ((RectTransform)image.transform).sizeDelta = new Vector2(100, 100);
            manager.propImagePrefab = image;
            var container = UI("PropImages", canvas);
            var rect = (RectTransform)container.transform;
            // Anchors from 0 to 1 with a zero sizeDelta make the container stretch to exactly the
            // canvas size.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            manager.propImageContainer = container.transform;
            manager.dragText = Label(canvas, "DragHint", "Release over the avatar to attach. Wheel: size, Shift+wheel: turn, X/Y: mirror, middle click: always on top, Delete: delete").gameObject;
            manager.dragText.SetActive(false);

            var window = UI("Props", canvas, typeof(PropWindow)).GetComponent<PropWindow>();
            window.content = UI("List", window.transform, typeof(VerticalLayoutGroup)).transform;
            var entry = UI("PropEntry", prefabs, typeof(PropEntryName));
            var thumbnail = UI("Image", entry.transform, typeof(RawImage), typeof(PropButton));
            ((RectTransform)thumbnail.transform).sizeDelta = new Vector2(64, 64);
            // The delete button is linked to the thumbnail's PropButton on the same entry
            // template.
            UI("Delete", thumbnail.transform, typeof(Image), typeof(PropDeleteButton)).GetComponent<PropDeleteButton>().button = thumbnail.GetComponent<PropButton>();
            window.propButtonPrefab = entry;
            Button(window.transform, "Add", "Add image").onClick.AddListener(window.AddProp);

            // Inactive before the window component comes, whose OnEnable needs the started PropManager.
            var settings = UI("PropSettings", canvas);
            settings.SetActive(false);
            var w = settings.AddComponent<PropSettingsWindow>();
            Button(window.transform, "Settings", "Prop settings").onClick.AddListener(() => settings.SetActive(true));
            var t = settings.transform;
            // The range is 0 to 0.5, and the start value comes from the manager's base settings.
            // SliderDefault records the same value for a double-click reset.
            var distance = Slider(t, "Distance", 0f, 0.5f, manager.baseSettings.distanceToAvatar);
            distance.gameObject.AddComponent<SliderDefault>().value = manager.baseSettings.distanceToAvatar;
            distance.onValueChanged.AddListener(v => manager.SettingsDistanceToAvatar = v);
            var smoothing = Slider(t, "Smoothing", 0f, 1f, manager.baseSettings.smoothing);
            // No value is set here, so this reset value stays at the float default 0, not at
            // baseSettings.smoothing.
            smoothing.gameObject.AddComponent<SliderDefault>();
            smoothing.onValueChanged.AddListener(v => manager.SettingsSmoothing = v);
            var onTop = Toggle(t, "AlwaysOnTop", "Always on top", manager.baseSettings.alwaysOnTop);
            onTop.onValueChanged.AddListener(on => manager.SettingsAlwaysOnTop = on);
            Button(t, "MirrorX", "Mirror X").onClick.AddListener(manager.ApplyMirrorX);
            Button(t, "MirrorY", "Mirror Y").onClick.AddListener(manager.ApplyMirrorY);
            Button(t, "Clear", "Clear props").onClick.AddListener(manager.ClearProps);
            Button(t, "Close", "Close").onClick.AddListener(() => settings.SetActive(false));
            // Each field name must match a private instance field of PropSettingsWindow. GetField
            // returns null for an unknown name, and the SetValue call on it then throws.
            foreach (var (field, control) in new (string, Object)[] { ("distanceToAvatar", distance), ("smoothing", smoothing), ("alwaysOnTop", onTop) })
                typeof(PropSettingsWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(w, control);

            var raycaster = new GameObject("MeshRaycaster", typeof(MeshRaycaster)).GetComponent<MeshRaycaster>();
            var rayCamera = new GameObject("RayCamera", typeof(Camera)).GetComponent<Camera>();
            rayCamera.transform.SetParent(raycaster.transform, false);
            // The camera is disabled, so it draws nothing on its own each frame; it clears to a
            // fully transparent color.
            rayCamera.enabled = false;
            rayCamera.clearFlags = CameraClearFlags.SolidColor;
            rayCamera.backgroundColor = Color.clear;
            raycaster.rayCamera = rayCamera;
            raycaster.detectShader = Shader.Find("Hidden/SurfaceID");
            raycaster.loader = Object.FindObjectOfType<AvatarLoader>();
        }
    }

    /// <summary>Names a library entry after its image file, so that console paths tell entries apart.</summary>
    public class PropEntryName : MonoBehaviour
    {
        /// <summary>
        /// Start runs once, giving the entry the file-name part of its button's imagePath; for
        /// example, props/cat.png becomes cat.png.
        /// </summary>
        void Start() { name = System.IO.Path.GetFileName(GetComponentInChildren<PropButton>().imagePath); }
    }

    /// <summary>The value a double click on a slider resets it to.</summary>
    public class SliderDefault : MonoBehaviour, IDefaultableFloat
    {
        public float value;
        /// <summary>
        /// Returns the stored value, which is 0 unless it was set.
        /// </summary>
        public float GetDefault() { return value; }
    }
}
