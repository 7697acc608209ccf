/*
 * Builds the lip sync panel under the general settings and connects each control to the
 * OpenSeeVRMDriver on the "Driver" object. The two lip sync toggles each hold the other. A
 * separate AudioPlayer object shares one AudioSource with the driver, as its cannedSource. The lip
 * sync toggle then gets its related controls and two tracking-panel mouth controls as unrelated.
 * Settings/Tracking must therefore exist before this runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>The audio panel under General: lip sync with its options, and the test with a sound file.</summary>
        static void BuildAudio(Transform canvas)
        {
            var driver = GameObject.Find("Driver").GetComponent<OpenSeeVRMDriver>();
            var panel = UI("Audio", canvas.Find("Settings/General"), typeof(VerticalLayoutGroup)).transform;
            var lipSync = Toggle(panel, "LipSync", "Audio based lip sync").gameObject.AddComponent<ToggleAudioLipSync>();
            var hybrid = Toggle(panel, "Hybrid", "Mix with tracked mouth", true).gameObject.AddComponent<ToggleHybridLipSync>();
            // The chained assignment gives both toggles the same driver, and the next two lines
            // link the toggles both ways.
            lipSync.openSeeVRMDriver = hybrid.openSeeVRMDriver = driver;
            lipSync.toggleHybridLipSync = hybrid;
            hybrid.toggleAudioLipSync = lipSync;

            var provider = Toggle(panel, "OldProvider", "Old lip sync provider").gameObject.AddComponent<ToggleLipSyncProvider>();
            provider.openSeeVRMDriver = driver;
            var maximize = Toggle(panel, "Maximize", "Maximize visemes", true).gameObject.AddComponent<ToggleMaximizeVisemes>();
            maximize.openSeeVRMDriver = driver;
            var gain = Slider(panel, "Gain", 1f, 3f, 1f);
            gain.gameObject.AddComponent<VisemeGainAdjust>().openSeeVRMDriver = driver;
            var smoothing = Slider(panel, "Smoothing", 0f, 1f, 0.75f);
            smoothing.gameObject.AddComponent<VisemeSmoothingAdjust>().openSeeVRMDriver = driver;
            var strength = Slider(panel, "Strength", 0f, 1f, 0f);
            strength.gameObject.AddComponent<VisemeStrengthAdjust>().openSeeVRMDriver = driver;

            var playerObject = new GameObject("AudioPlayer", typeof(AudioSource), typeof(AudioPlayer));
            var player = playerObject.GetComponent<AudioPlayer>();
            player.openSeeVRMDriver = driver;
            // The player's audioSource and the driver's cannedSource are one and the same
            // AudioSource component.
            player.audioSource = driver.cannedSource = playerObject.GetComponent<AudioSource>();
            var test = Button(panel, "TestFile", "Test with a sound file");
            test.gameObject.AddComponent<PickAudio>().audioPlayer = player;
            var stop = Button(panel, "Stop", "Stop");
            stop.onClick.AddListener(player.Stop);

            // These are the seven controls made above. If Settings/Tracking is missing,
            // canvas.Find returns null and the tracking.Find call below throws a
            // NullReferenceException.
            lipSync.related = new[] { provider.gameObject, maximize.gameObject, gain.gameObject, smoothing.gameObject, strength.gameObject, test.gameObject, stop.gameObject };
            var tracking = canvas.Find("Settings/Tracking");
            lipSync.unrelated = new[] { tracking.Find("MouthSensitivity").gameObject, tracking.Find("MouthSmoothing").gameObject };
        }
    }
}
