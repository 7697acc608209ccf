/*
 * Wires Leap Motion hand tracking onto the scene's character. VRIK is added and its head target is
 * set to the face tracker's IK target. A LeapTracking hierarchy holds the service provider, a
 * reference target and the hand controller, and one LeapMotionSetup object receives references to
 * all of them. A settings panel is then filled with controls, each bound by a parameter name to
 * that same setup. The mirror button gets the IK target, hand controller, setup and tracking
 * panel. The objects named Character, IKTargetWrapper/IKTarget and Settings/Tracking must exist
 * before BuildLeap runs, because each lookup's result is used at once.
 */
using Leap.Unity;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.UI;
using OpenSee;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>The character's VRIK, the Leap objects, the hand controller, the Leap settings panel and the mirror button.</summary>
        static void BuildLeap(Transform canvas)
        {
            var character = GameObject.Find("Character");
            var ikTarget = GameObject.Find("IKTargetWrapper/IKTarget").GetComponent<OpenSeeIKTarget>();
            var vrik = character.AddComponent<VRIK>();
            // Bone references are filled from the character's rig first, so the solver exists when
            // its head target is assigned below.
            vrik.AutoDetectReferences();
            vrik.solver.spine.headTarget = ikTarget.transform;

            var components = new GameObject("LeapTracking").transform;
            var trackerBase = new GameObject("TrackerBase", typeof(LeapServiceProvider)).transform;
            trackerBase.SetParent(components, false);
            // The reference target is created with an Offset child under it and left disabled; the
            // setup object reaches both through referenceTarget.
            var reference = new GameObject("ReferenceTarget", typeof(ReferenceTarget)).GetComponent<ReferenceTarget>();
            reference.transform.SetParent(components, false);
            reference.offset = new GameObject("Offset").transform;
            reference.offset.SetParent(reference.transform, false);
            reference.enabled = false;
            var hands = new GameObject("HandController", typeof(FinalIKOrionLeapHandController)).GetComponent<FinalIKOrionLeapHandController>();
            hands.transform.SetParent(components, false);
            // This provider is also given to setup.leapProvider, so the hand controller and the
            // setup refer to the single provider on TrackerBase.
            hands.provider = trackerBase.GetComponent<LeapServiceProvider>();
            hands.track = true; // the Leap tracking button's default while nothing is stored

            var setup = new GameObject("LeapMotion", typeof(LeapMotionSetup)).GetComponent<LeapMotionSetup>();
            setup.animator = character.GetComponent<Animator>();
            setup.trackerBase = trackerBase;
            setup.handController = hands;
            setup.referenceTarget = reference;
            setup.leapProvider = hands.provider;
            setup.trackingComponents = components;
            setup.gizmoPos = new GameObject("GizmoPos").transform;
            setup.gizmoRot = new GameObject("GizmoRot").transform;
            // worldPositionStays is false, so both gizmo transforms start at the tracker base's
            // local origin with no rotation.
            setup.gizmoPos.SetParent(trackerBase, false);
            setup.gizmoRot.SetParent(trackerBase, false);

            var panel = UI("Leap", canvas.Find("Settings/Tracking"), typeof(VerticalLayoutGroup)).transform;
            // A dropdown's value is its option index, so choosing "Head" sends 2 for position.
            LeapChoice(panel, setup, "position", "Desktop", "Chest", "Head", "Chest (fixed)", "Screen top");
            LeapChoice(panel, setup, "mode", "HMD A", "HMD B", "Desktop", "Screen top");
            LeapToggle(panel, setup, "swap");
            LeapSlider(panel, setup, "scale", 0.1f, 3f);
            LeapSlider(panel, setup, "threshold", 0f, 1f);
            LeapSlider(panel, setup, "smoothing", 0f, 1f);
            // The joined names, such as posX or rotZ, are the keys passed to GetDefaultF, SetValue
            // and ParameterControl.
            foreach (var axis in new[] { "X", "Y", "Z" })
                LeapSlider(panel, setup, "pos" + axis, -2f, 2f);
            foreach (var axis in new[] { "X", "Y", "Z" })
                LeapSlider(panel, setup, "rot" + axis, -180f, 180f);
            LeapSlider(panel, setup, "transitionIn", 0f, 5f);
            LeapSlider(panel, setup, "transitionOut", 0f, 5f);
            LeapSlider(panel, setup, "grace", 0f, 5f);
            LeapToggle(panel, setup, "rangeLimit");
            LeapSlider(panel, setup, "maximumRange", 0.1f, 2f);

            var mirror = Button(canvas, "Mirror", "Mirror").gameObject.AddComponent<ToggleMirror>();
            mirror.openSeeIKTarget = ikTarget;
            mirror.handController = hands;
            mirror.leapMotionSetup = setup;
            mirror.offsetSliders = canvas.Find("Settings/Tracking").GetComponent<OffsetSliders>();
        }

        static void LeapSlider(Transform panel, LeapMotionSetup setup, string name, float min, float max)
        {
            // The slider starts at the setup's default for this name, not at the stored value.
            var s = Slider(panel, name, min, max, setup.GetDefaultF(name));
            // Both a float and an int are sent. The cast truncates toward zero, so 1.7 sends (1.7,
            // 1) and -0.5 sends (-0.5, 0).
            s.onValueChanged.AddListener(v => setup.SetValue(name, v, (int)v));
            // The same name ties this listener and the ParameterControl to one parameter of the
            // same setup.
            s.gameObject.AddComponent<ParameterControl>().Bind(setup, name);
        }

        static void LeapToggle(Transform panel, LeapMotionSetup setup, string name)
        {
            var t = Toggle(panel, name, name);
            // A toggle sends 1 when on and 0 when off, in both the float and the int slot.
            t.onValueChanged.AddListener(on => setup.SetValue(name, on ? 1 : 0, on ? 1 : 0));
            t.gameObject.AddComponent<ParameterControl>().Bind(setup, name);
        }

        static void LeapChoice(Transform panel, LeapMotionSetup setup, string name, params string[] options)
        {
            var d = Dropdown(panel, name, options);
            // The option index i is sent unchanged in both slots.
            d.onValueChanged.AddListener(i => setup.SetValue(name, i, i));
            d.gameObject.AddComponent<ParameterControl>().Bind(setup, name);
        }
    }
}
