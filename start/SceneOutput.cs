/*
 * Adds the background-image and virtual-camera controls to the camera settings. One
 * AlphaDilateCommandBuffer found in the scene is shared by the background loader and the
 * virtual-camera toggle. The toggle also gets the Transparency control, the KeepEnabled toggle and
 * the LowLatency object. A Driver object holds RegisterCam with its install and uninstall buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>The background image buttons with their preview, and the virtual camera's toggles and driver install/uninstall buttons.</summary>
        static void BuildOutput(Transform canvas)
        {
            // FindObjectOfType returns the first active instance it finds, or null if there is
            // none.
            var alphaDilate = Object.FindObjectOfType<AlphaDilateCommandBuffer>();
            var image = canvas.Find("Settings/Camera/Image");
            var background = Button(image, "Background", "Load background").gameObject.AddComponent<LoadBackground>();
            background.alphaDilate = alphaDilate;
            background.preview = UI("BackgroundPreview", image, typeof(Image)).GetComponent<Image>();
            background.unloadBtn = Button(image, "BackgroundUnload", "Unload background");
            // This is a one-pixel texture whose single pixel is set to black.
            background.blackTex = new Texture2D(1, 1);
            background.blackTex.SetPixel(0, 0, Color.black);

            var panel = canvas.Find("Settings/Camera/VirtualCamera");
            var virtualCam = panel.Find("VirtualCam").gameObject.AddComponent<ToggleVirtualCam>();
            virtualCam.alphaDilate = alphaDilate;
            virtualCam.toggleAlphaDilate = image.Find("Transparency").GetComponent<ToggleAlphaDilate>();
            virtualCam.keepEnabled = panel.Find("KeepEnabled").GetComponent<Toggle>();
            // Two objects are listed as related: the KeepEnabled toggle's object and LowLatency.
            virtualCam.related = new[] { virtualCam.keepEnabled.gameObject, panel.Find("LowLatency").gameObject };

            var driver = UI("Driver", panel, typeof(RegisterCam)).GetComponent<RegisterCam>();
            driver.registerButton = Button(driver.transform, "Install", "Install virtual camera");
            driver.unregisterButton = Button(driver.transform, "Uninstall", "Uninstall virtual camera");
        }
    }
}
