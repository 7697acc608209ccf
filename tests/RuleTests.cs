/*
 * Checks three settings rules through the scene fixture. The settings store writes vectors and
 * quaternions as one line per component, writes bools as 1 or 0, and reads them back after its
 * memory copy is dropped. A setting slider clamps an out-of-range stored value and falls back on
 * one it cannot parse. TriggerInits applies a toggle setting's default to an inactive object
 * exactly once, without saving it.
 */
using System.IO;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void SettingsStoreRoundTripsVectorsAndBools()
        {
            // Passing false creates the data folder without building the scene, so only the
            // settings store is exercised here.
            using var s = new SceneFixture(false);
            VSFConfig.SetConfig("Pos", new Vector3(1.5f, -2f, 0.25f));
            VSFConfig.SetConfig("Rot", new Quaternion(0f, 0.5f, 0f, 0.75f));
            VSFConfig.SetConfig("Flag", true);
            VSFConfig.SetConfig("Other", false);
            // Each component gets its axis letter appended to the key, and the trailing newline in
            // each expectation stops a prefix such as 1.5 from matching a longer number.
            var text = File.ReadAllText(Path.Combine(s.DataPath, "settings.ini"));
            Assert.Contains("PosX=1.5\n", text);
            Assert.Contains("PosZ=0.25\n", text);
            Assert.Contains("RotW=0.75\n", text);
            Assert.Contains("Flag=1\n", text);
            // With the memory copy dropped, the reads below must parse settings.ini, so they test
            // the file format rather than a cache.
            s.ForgetSettings();
            // A component can be read back as plain text under its suffixed key, here PosY giving
            // -2.
            Assert.Equal("-2", VSFConfig.GetConfig("PosY", ""));
            Assert.True(VSFConfig.GetConfig("Flag", false));
            Assert.False(VSFConfig.GetConfig("Other", true));
            // A key that was never written returns the default passed in.
            Assert.True(VSFConfig.GetConfig("Missing", true));
        }

        [Fact]
        public void SettingSliderClampsStoredAndUnparsableValues()
        {
            using var s = new SceneFixture(false);
            // 99 lies above the slider's range, so after a restart the slider shows the maximum 5;
            // "abc" cannot be parsed and the slider shows 1.
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "WindStrength=99\n");
            s.Restart();
            Assert.Equal(5f, s.Get<Slider>("Canvas/Settings/General/WindStrength").value);
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "WindStrength=abc\n");
            s.Restart();
            Assert.Equal(1f, s.Get<Slider>("Canvas/Settings/General/WindStrength").value);
        }

        [Fact]
        public void TriggerInitsReachesInactiveObjectsOnce()
        {
            using var s = new SceneFixture(false);
            PlayerLoop.Reset();
            var root = new GameObject("Root");
            var hidden = SceneBuilder.Toggle(root.transform, "Hidden", "");
            // The toggle is inactive both when its SettingToggle is added and when TriggerInits
            // runs, which is the case under test.
            hidden.gameObject.SetActive(false);
            var setting = hidden.gameObject.AddComponent<SettingToggle>();
            setting.settingName = "HiddenFlag";
            setting.defaultValue = true;
            int calls = 0;
            hidden.onValueChanged.AddListener(v => calls++);
            new GameObject("Inits").AddComponent<TriggerInits>();
            s.Frames(3);
            Assert.True(hidden.isOn);
            Assert.Equal(1, calls);
            // Applying a default must not write the setting to settings.ini.
            Assert.DoesNotContain("HiddenFlag", s.Settings);
            // Activating the object later must not fire onValueChanged again, so calls stays at 1.
            hidden.gameObject.SetActive(true);
            s.Frames(2);
            Assert.Equal(1, calls);
        }
    }
}
