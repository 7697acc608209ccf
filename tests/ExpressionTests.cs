/*
 * Exercises expression hotkeys, per-row expression settings, recorded expression detection, custom
 * expressions from a generated VRM, and bundle animations. Every test starts from Open, which
 * enables detection in settings, waits out the start-up restore, re-enables the detector and opens
 * the Expressions tab. Key presses go through Press, so modifiers are down before the key and
 * released after it. Results are read as blend shape weights on the Character's proxy, as driver
 * expression fields, or as saved settings text.
 */
using System.Collections.Generic;
using System.Linq;
using UniGLTF;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using Xunit;
using Tracker = FaceTracker.Program;

namespace Tests
{
    public class ExpressionTests
    {
        const string Rows = "Canvas/Settings/Expressions/Rows/";

        /// <summary>
        /// Reads a clip's current weight by name for custom clips; the overload below reads a
        /// preset clip.
        /// </summary>
        static float Weight(SceneFixture s, string clip) { return s.Get<VRMBlendShapeProxy>("Character").GetValue(BlendShapeKey.CreateUnknown(clip)); }
        static float Weight(SceneFixture s, BlendShapePreset p) { return s.Get<VRMBlendShapeProxy>("Character").GetValue(BlendShapeKey.CreateFromPreset(p)); }
        static OpenSeeVRMDriver Driver(SceneFixture s) { return s.Get<OpenSeeVRMDriver>("Driver"); }

        /// <summary>
        /// Extra settings are appended after ExpressionDetection=1, so each added line needs its
        /// own trailing newline.
        /// </summary>
        static SceneFixture Open(string settings = "")
        {
            var s = new SceneFixture("ExpressionDetection=1\n" + settings);
            // Full detection shows the record controls; the start-up restore turns the detector off, so it is turned on again.
            s.Frames(31);
            s.Get<OpenSee.OpenSeeExpression>("OpenSeeExpression").enabled = true;
            s.OpenSettings("Expressions");
            return s;
        }

        /// <summary>Presses the key with the modifiers held, as a user does.</summary>
        static void Press(SceneFixture s, string key, params string[] modifiers)
        {
            // Holds run first and releases in a later Run, so the key press happens while every
            // modifier is down.
            s.Run(modifiers.Select(m => "hold " + m).ToArray());
            s.Run("key " + key);
            s.Run(modifiers.Select(m => "release " + m).ToArray());
        }

        [Fact]
        public void HotkeysSwitchExpressionsWithTransitionToggleAndAdditive()
        {
            // joy is made additive through settings, so later it layers over angry instead of
            // replacing it.
            using var s = Open("Additivejoy=1\n");
            var rows = s.Find(Rows.TrimEnd('/')).transform;
            Assert.Equal(new[] { "neutral", "fun", "angry", "joy", "sorrow", "surprise" }, Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i).name));
            Assert.Contains("[Text \"Ctrl+Shift+F2\"]", s.Run("tree " + Rows + "fun/Hotkey"));

            Press(s, "F2", "LeftControl", "LeftShift");
            // Right after the press, fun is mid-transition between 0.01 and 0.9. It reaches 1
            // after 20 frames.
            float half = Weight(s, BlendShapePreset.Fun);
            Assert.InRange(half, 0.01f, 0.9f);
            s.Frames(20);
            Assert.Equal(1f, Weight(s, BlendShapePreset.Fun));
            // angry is not additive, so switching to it drops fun to 0.
            Press(s, "F3", "LeftControl", "LeftShift");
            s.Frames(20);
            Assert.Equal(0f, Weight(s, BlendShapePreset.Fun));
            Assert.Equal(1f, Weight(s, BlendShapePreset.Angry));
            Press(s, "F4", "LeftControl", "LeftShift");
            s.Frames(20);
            Assert.Equal(1f, Weight(s, BlendShapePreset.Joy));
            Assert.Equal(1f, Weight(s, BlendShapePreset.Angry));
            // The second press of angry's hotkey toggles it off. A bare F3 without modifiers must
            // not turn it back on, and the additive joy stays at 1.
            Press(s, "F3", "LeftControl", "LeftShift");
            Press(s, "F3");
            s.Frames(20);
            Assert.Equal(0f, Weight(s, BlendShapePreset.Angry));
            Assert.Equal(1f, Weight(s, BlendShapePreset.Joy));
        }

        [Fact]
        public void RowSettingsApplySaveAndComeBackAndAssignedHotkeyWorks()
        {
            using var s = Open();
            // Hold mode clears toggle, and Transition 0 makes switches instant, which is why two
            // frames suffice after the restart.
            s.Run("set " + Rows + "fun/Blink off", "set " + Rows + "fun/Mouth off", "set " + Rows + "fun/Blending/Additive on",
                "set " + Rows + "fun/Mode/Hold on", "set " + Rows + "fun/Transition 0");
            var fun = Driver(s).GetExpression("fun");
            Assert.False(fun.enableBlinking || fun.enableVisemes || fun.toggle);
            Assert.True(fun.additive);
            Assert.Equal(0f, fun.transitionTime);
            // Clicking the hotkey field starts capture. The key pressed with Alt held is shown as
            // Alt+G, and the deferred save writes 1095 after 70 frames.
            s.Run("click " + Rows + "fun/Hotkey");
            s.Run("hold LeftAlt");
            Press(s, "G");
            s.Run("release LeftAlt");
            Assert.Contains("[Text \"Alt+G\"]", s.Run("tree " + Rows + "fun/Hotkey"));
            s.Frames(70);
            Assert.Contains("Hotkeyfun=1095\n", s.Settings);

            // After Restart the row controls show the saved values. With Hold mode, fun is at 1
            // only while Alt+G is held down.
            s.Restart();
            s.OpenSettings("Expressions");
            Assert.Contains("Blink  [Toggle off]", s.Run("tree " + Rows + "fun"));
            Assert.Contains("Additive  [Toggle on]", s.Run("tree " + Rows + "fun/Blending"));
            Assert.Contains("Hold  [Toggle on]", s.Run("tree " + Rows + "fun/Mode"));
            Assert.Contains("[Slider 0 ", s.Run("tree " + Rows + "fun/Transition"));
            s.Run("hold LeftAlt", "hold G");
            s.Frames(2);
            Assert.Equal(1f, Weight(s, BlendShapePreset.Fun));
            s.Run("release G", "release LeftAlt");
            s.Frames(2);
            Assert.Equal(0f, Weight(s, BlendShapePreset.Fun));

            // Escape during capture clears the binding: the field shows None, -1 is saved, and
            // Alt+G no longer changes fun.
            s.Run("click " + Rows + "fun/Hotkey");
            Press(s, "Escape");
            Assert.Contains("[Text \"None\"]", s.Run("tree " + Rows + "fun/Hotkey"));
            Assert.Contains("Hotkeyfun=-1\n", s.Settings);
            Press(s, "G", "LeftAlt");
            Assert.Equal(0f, Weight(s, BlendShapePreset.Fun));
        }

        [Fact]
        public void RecordedAndTrainedExpressionsAreDetectedAndClearingRemovesSamples()
        {
            using var s = Open();
            var detector = s.Get<OpenSee.OpenSeeExpression>("OpenSeeExpression");
            // Each row records ten tracked frames. joy's mouth steps by 0.005 from 0.9 to 0.945,
            // so its samples are not identical.
            foreach (var (row, mouth) in new[] { ("neutral", 0f), ("joy", 0.9f) })
            {
                s.Run("set " + Rows + row + "/Record on");
                for (int i = 0; i < 10; i++) s.Track(left: 0.9f, right: 0.9f, mouth: mouth + i * 0.005f, frames: 1);
                s.Run("set " + Rows + row + "/Record off");
            }
            // Only rows with recorded samples become detectable, and the list is sorted before
            // comparing.
            Assert.Equal(new[] { "joy", "neutral" }, detector.GetExpressions().OrderBy(e => e));
            // After training, an open mouth of 0.9 is classed as joy and drives Joy to 1. A closed
            // mouth switches back to neutral.
            s.Run("click Canvas/Settings/Expressions/Calibration/Train");
            for (int i = 0; i < 10; i++) s.Track(left: 0.9f, right: 0.9f, mouth: 0.9f, frames: 1);
            s.Frames(20);
            Assert.Equal("joy", detector.expression);
            Assert.Equal(1f, Weight(s, BlendShapePreset.Joy));
            for (int i = 0; i < 10; i++) s.Track(left: 0.9f, right: 0.9f, mouth: 0f, frames: 1);
            s.Frames(20);
            Assert.Equal(0f, Weight(s, BlendShapePreset.Joy));
            Assert.Equal(1f, Weight(s, BlendShapePreset.Neutral));

            // Clear on the joy row removes its samples, leaving neutral alone.
            s.Run("click " + Rows + "joy/Clear");
            Assert.Equal(new[] { "neutral" }, detector.GetExpressions());
        }
    

        [Fact]
        public void SetupOrdersSkipsSanitisesAndReadsStoredValuesUnderTheTrigger()
        {
            // Transitionsurprise=500 is kept, Transitionjoy=30000 comes back as 120, and
            // Hotkeyfun=-1 leaves fun unbound. Hotkeyangry=16 comes back as 114 with Ctrl set, and
            // HotkeySMIRK=1095 is read for the custom trigger SMIRK.
            using var s = Open("Transitionsurprise=500\nHotkeySMIRK=1095\nHotkeyfun=-1\nHotkeyangry=16\nTransitionjoy=30000\nAdditiveneutral=1\n");
            var vrm = new VrmFiles { Custom = new List<string> { "Smirk", "SURPRISE", "BrowInnerUp", "My Face=1" } };
            var model = new VRMImporterContext(new VRMData(new GlbFileParser(vrm.Write(s.DataPath)).Parse())).Load();
            s.Get<ExpressionSetup>("ExpressionSetup").SetupExpressions(model.Root);
            s.Frames(2);
            var driver = Driver(s);
            // Presets keep their fixed order and custom triggers follow them. Triggers are
            // upper-cased, with the space and the equals sign turned into underscores. MY_FACE_1
            // precedes SMIRK although listed after it, while the row label reads My Face 1.
            Assert.Equal(new[] { "neutral", "fun", "angry", "joy", "sorrow", "surprise", "MY_FACE_1", "SMIRK" }, driver.expressions.Select(e => e.trigger));
            var rows = s.Find(Rows.TrimEnd('/')).transform;
            Assert.Equal("My Face 1", rows.GetChild(6).Find("Name").GetComponent<Text>().text);
            var surprise = driver.GetExpression("surprise");
            Assert.Equal((500f, 117, false), (surprise.transitionTime, surprise.hotkey, surprise.additive));
            Assert.Equal((-1, 114, true, 120f, false), (driver.GetExpression("fun").hotkey, driver.GetExpression("angry").hotkey, driver.GetExpression("angry").ctrlKey, driver.GetExpression("joy").transitionTime, driver.GetExpression("neutral").additive));
            var smirk = driver.GetExpression("SMIRK");
            Assert.Equal((0x47, false, false, true, true), (smirk.hotkey, smirk.shiftKey, smirk.ctrlKey, smirk.altKey, smirk.additive));
            // BrowInnerUp gets no expression, and SURPRISE adds no entry beside the preset
            // surprise.
            Assert.Null(driver.GetExpression("BROWINNERUP"));
            Assert.Null(driver.GetExpression("SURPRISE"));

            var manager = s.Get<HotkeyManager>("HotkeyManager");
            Assert.True(manager.IsGoodKey(0x770) && manager.IsGoodKey(0x41));
            Assert.False(manager.IsGoodKey(0) || manager.IsGoodKey(0x10) || manager.IsGoodKey(0x301) || manager.IsGoodKey(0x800) || manager.IsGoodKey(-1));
            // The driver is pointed at the loaded model's proxy, so the trigger SMIRK sets that
            // model's clip named Smirk.
            driver.vrmBlendShapeProxy = model.Root.GetComponent<VRMBlendShapeProxy>();
            Press(s, "G", "LeftAlt");
            s.Frames(20);
            Assert.Equal(1f, model.Root.GetComponent<VRMBlendShapeProxy>().GetValue(BlendShapeKey.CreateUnknown("Smirk")));
        }

        [Fact]
        public void ActiveExpressionFlagsHoldBackTrackedBlinkAndMouth()
        {
            // Blinkjoy=0 and Mouthjoy=0 hold back tracked blinking and visemes while joy is
            // active. Before joy, closed eyes and an open mouth push Blink and A above 0.5.
            using var s = Open("Blinkjoy=0\nMouthjoy=0\n");
            for (int i = 0; i < 10; i++) s.Track(left: 0f, right: 0f, mouth: 0.9f, frames: 1);
            Assert.True(Weight(s, BlendShapePreset.Blink) > 0.5f && Weight(s, BlendShapePreset.A) > 0.5f);
            Press(s, "F4", "LeftControl", "LeftShift");
            for (int i = 0; i < 10; i++) s.Track(left: 0f, right: 0f, mouth: 0.9f, frames: 1);
            Assert.Equal((0f, 0f, 1f), (Weight(s, BlendShapePreset.Blink), Weight(s, BlendShapePreset.A), Weight(s, BlendShapePreset.Joy)));
            // The switch sets a static flag, so it is turned back on to keep later tests on
            // standard accumulation.
            s.Run("set Canvas/Settings/Expressions/StandardAccumulation off");
            Assert.True(BlendShapeAccumulationConfig.useMaxAccumulation);
            s.Run("set Canvas/Settings/Expressions/StandardAccumulation on");
        }

        [Fact]
        public void CustomAnimationsOfABundlePlayWithTheExpressionWeights()
        {
            using var s = Open("HotkeySMIRK=1095\n");
            // The bundle binds Grin to Smirk with IK disabled and Jump to joy without it, so only
            // Smirk may change the IK weight.
            AvatarSettingsTests.LoadVrm(s, "anim.vsfavatar", AvatarSettingsTests.Bundle((0, "[{\"type\":\"VSeeFace.VSF_Animations\",\"fields\":{\"animations\":[" +
                "{\"blendshapeName\":\"Smirk\",\"animation\":{\"name\":\"Grin\"},\"disableIK\":true},{\"blendshapeName\":\"joy\",\"animation\":{\"name\":\"Jump\"}}]}}]")));
            var ik = s.Get<AvatarLoader>("AvatarLoader").vrik;
            s.Frames(2);
            Assert.Equal(1f, ik.solver.IKPositionWeight);
            // Selecting joy keeps full IK. Toggling Smirk on drops the IK position weight to 0,
            // and toggling it off restores 1.
            Press(s, "F4", "LeftControl", "LeftShift");
            s.Frames(20);
            Assert.Equal(1f, ik.solver.IKPositionWeight);
            Press(s, "G", "LeftAlt");
            s.Frames(20);
            Assert.Equal(0f, ik.solver.IKPositionWeight);
            Press(s, "G", "LeftAlt");
            s.Frames(20);
            Assert.Equal(1f, ik.solver.IKPositionWeight);
        }
    }
}
