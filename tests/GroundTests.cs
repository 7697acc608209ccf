/*
 * Checks general UI behaviour on a SceneFixture: the first-start tutorial, settings tabs, the
 * binders that restore and save controls from settings.ini, slider double-click reset and its
 * display, and the About page's links and IP text. Some checks read the settings text right after
 * a change to show that saving waits for frames, then step frames and read it again.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class GroundTests
    {
        /// <summary>
        /// The Next button shows a (3) countdown and stays disabled until 180 frames pass. Closing
        /// the second page saves TutorialDone=1, so after Restart only the start screen shows.
        /// </summary>
        [Fact]
        public void TutorialCountsDownOnFirstStartAndStaysClosedAfter()
        {
            using var s = new SceneFixture();
            Assert.True(s.Find("Canvas/Tutorial").activeInHierarchy);
            Assert.False(s.Find("Canvas/Tutorial/X").activeSelf);
            Assert.Contains("[Text \"(3)\"]", s.Run("tree Canvas/Tutorial/Page1/Next"));
            Assert.Contains("(not interactable)", s.Run("tree Canvas/Tutorial/Page1/Next"));
            s.Frames(180);
            s.Run("click Canvas/Tutorial/Page1/Next");
            Assert.True(s.Find("Canvas/Tutorial/Page2").activeSelf);
            s.Frames(180);
            Assert.Contains("[Text \"X\"]", s.Run("tree Canvas/Tutorial/Page2/Close"));
            s.Run("click Canvas/Tutorial/Page2/Close");
            Assert.False(s.Find("Canvas/Tutorial").activeSelf);
            Assert.True(s.Find("Canvas/StartScreen").activeSelf);
            Assert.Contains("TutorialDone=1", s.Settings);

            s.Restart();
            Assert.False(s.Find("Canvas/Tutorial").activeSelf);
            Assert.False(s.Find("Canvas/Skip").activeSelf);
            Assert.True(s.Find("Canvas/StartScreen").activeSelf);
        }

        [Fact]
        public void TabsSwitchPanels()
        {
            using var s = new SceneFixture();
            s.OpenSettings("About");
            Assert.True(s.Find("Canvas/Settings/About").activeSelf);
            Assert.False(s.Find("Canvas/Settings/General").activeSelf);
            // An unselected tab is tinted light grey.
            Assert.Equal(new Color(0.8f, 0.8f, 0.8f, 1f), s.Get<Image>("Canvas/Settings/Tabs/General").color);
            s.Run("click Canvas/Settings/Tabs/General");
            Assert.True(s.Find("Canvas/Settings/General").activeSelf);
            Assert.False(s.Find("Canvas/Settings/About").activeSelf);
        }

        [Fact]
        public void SettingBindersRestoreWithoutSavingAndSaveChanges()
        {
            using var s = new SceneFixture(false);
            // The file is written before Restart so the binders load it. After 100 frames it must
            // still begin with exactly these lines, showing that restoring did not rewrite them.
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "Drift=1\nWindStrength=2.5\nIFacialMocapMode=1\nVMCReceiverPort=40000\n");
            s.Restart();
            s.Frames(100);
            Assert.True(s.Get<Toggle>("Canvas/Settings/General/Drift").isOn);
            Assert.Equal(2.5f, s.Get<Slider>("Canvas/Settings/General/WindStrength").value);
            Assert.Equal(1, s.Get<Dropdown>("Canvas/Settings/General/IFacialMocapMode").value);
            Assert.Equal("40000", s.Get<InputField>("Canvas/Settings/Avatar/VMCReceiver/Port").text);
            Assert.StartsWith("Drift=1\nWindStrength=2.5\nIFacialMocapMode=1\nVMCReceiverPort=40000\n", s.Settings);

            s.OpenSettings("Avatar");
            s.Run("set Canvas/Settings/Avatar/VMCReceiver/Port 39540", "click Canvas/Settings/Tabs/General", "set Canvas/Settings/General/Drift off",
                "set Canvas/Settings/General/WindStrength 3", "set Canvas/Settings/General/IFacialMocapMode 0");
            // Changes are not written at once. 80 frames later every changed value is saved,
            // including the port from the Avatar tab.
            Assert.DoesNotContain("WindStrength=3", s.Settings);
            s.Frames(80);
            Assert.Contains("Drift=0", s.Settings);
            Assert.Contains("WindStrength=3", s.Settings);
            Assert.Contains("IFacialMocapMode=0", s.Settings);
            Assert.Contains("VMCReceiverPort=39540", s.Settings);

            s.Restart();
            Assert.False(s.Get<Toggle>("Canvas/Settings/General/Drift").isOn);
            Assert.Equal(3f, s.Get<Slider>("Canvas/Settings/General/WindStrength").value);
            Assert.Equal("39540", s.Get<InputField>("Canvas/Settings/Avatar/VMCReceiver/Port").text);
        }

        [Fact]
        public void DoubleClickResetsSliderAndDisplayFollowsValue()
        {
            using var s = new SceneFixture();
            s.OpenSettings();
            s.Run("set Canvas/Settings/General/WindStrength 4");
            Assert.Equal("4.00", s.Get<Text>("Canvas/SliderDisplay/On/Popup/Value").text);
            var handle = "Canvas/Settings/General/WindStrength/Handle Slide Area/Handle";
            // The first click on the handle keeps 4. The second counts as a double click and
            // resets the value to its default 1, and the popup follows with two decimals.
            s.Run("click " + handle);
            Assert.Equal(4f, s.Get<Slider>("Canvas/Settings/General/WindStrength").value);
            s.Run("click " + handle);
            Assert.Equal(1f, s.Get<Slider>("Canvas/Settings/General/WindStrength").value);
            Assert.Equal("1.00", s.Get<Text>("Canvas/SliderDisplay/On/Popup/Value").text);
        }

        [Fact]
        public void EscapeLinksLogsAndAddress()
        {
            using var s = new SceneFixture();
            // A log file is created so the OpenLogs command names it.
            File.WriteAllText(Path.Combine(s.DataPath, "output.txt"), "x");
            s.OpenSettings();
            s.Run("key Escape");
            s.Frames(1);
            Assert.False(s.Find("Canvas/Settings").activeSelf);

            s.OpenSettings("About");
            Assert.Contains("open https://", s.Run("click Canvas/Settings/About/Link"));
            var logs = s.Run("click Canvas/Settings/About/OpenLogs");
            Assert.Contains("open file:///", logs);
            Assert.Contains("output.txt", logs);
            Assert.Contains("open file:///", s.Run("click Canvas/Settings/About/LogFolder"));
            var ip = s.Get<Text>("Canvas/Settings/About/IP").text;
            // The IP line lists dotted IPv4 addresses separated by commas, or shows a single
            // question mark.
            Assert.Matches(@"^IP: (\d+\.\d+\.\d+\.\d+(, )?)+$|^IP: \?$", ip);
        }
    }
}
