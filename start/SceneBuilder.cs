/*
 * Creates the program's scene entirely in code. Build makes the event system and a 1280 by 720
 * canvas, then calls one builder per area, and each builder creates objects through the small UI
 * helpers at the end and hands them their references. Some builders find other builders' objects
 * by name, so Build's order matters: BuildSettings runs first because later builders look up its
 * tab panels as Settings/Camera and Settings/Expressions. The helpers give controls child names
 * that other code searches for, such as a button's Text child.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Start
{
    /// <summary>
    /// Builds in code what the engine's scene file held: the objects, their components, the values and
    /// references of their inspector fields, and the event wiring. Tests build the same scene.
    /// </summary>
    public static partial class SceneBuilder
    {
        public static GameObject Canvas;

        public static void Build()
        {
            new GameObject("EventSystem", typeof(EventSystem));
            // Null as parent leaves the canvas at the scene root; the size set below replaces the
            // 160 by 30 that UI gives every object.
            Canvas = UI("Canvas", null, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            var canvas = Canvas.transform;
            ((RectTransform)canvas).sizeDelta = new Vector2(1280, 720);

            // Must run first, since BuildCamera and BuildExpressions find their panels under
            // Settings by path; the returned object is captured by the OpenSettings button below.
            var settings = BuildSettings(canvas);
            BuildCamera(canvas);
            BuildOutput(canvas);
            var startScreen = UI("StartScreen", canvas);
            startScreen.SetActive(false);
            Button(startScreen.transform, "OpenSettings", "Settings").onClick.AddListener(() => settings.SetActive(true));
            // The hidden start screen goes to the tutorial's final button as one of its starters.
            BuildTutorial(canvas, new[] { startScreen });
            BuildLocalization(canvas);

            // The value popup nests under On and starts hidden; SliderDisplay gets the label, the
            // popup as its active object and On, and MagicSliders gets this one SliderDisplay.
            var display = UI("SliderDisplay", canvas, typeof(SliderDisplay));
            var on = UI("On", display.transform);
            var popup = UI("Popup", on.transform);
            popup.SetActive(false);
            var sliderDisplay = display.GetComponent<SliderDisplay>();
            sliderDisplay.text = Label(popup.transform, "Value", "");
            sliderDisplay.active = popup;
            sliderDisplay.on = on;
            UI("MagicSliders", canvas, typeof(MagicSliders)).GetComponent<MagicSliders>().sliderDisplay = sliderDisplay;
            UI("TriggerInits", canvas, typeof(TriggerInits));
            BuildTracking(canvas);
            BuildAudio(canvas);
            BuildTrackerStart(canvas);
            BuildSystem(canvas);
            BuildVRoidHub(canvas);
            BuildExpressions(canvas);
            BuildLeap(canvas);
            BuildVMC(canvas);
            BuildAvatar(canvas);
            BuildAvatarSettings(canvas);
            // GameObject.Find, used by BuildGizmos, returns only active objects, so
            // CameraAnchor/MainCamera and LeapMotion must exist and be active by now.
            BuildGizmos();
            BuildProps(canvas);
        }

        /// <summary>
        /// Next swaps page one for page two, and Skip, placed on the canvas rather than in the
        /// tutorial, jumps to page two and hides itself. X calls the same OnClick as the Close
        /// button's TutorialDelay; only that second TutorialDelay gets the tutorial, starters and
        /// language picker, while the one on Next gets none.
        /// </summary>
        static void BuildTutorial(Transform canvas, GameObject[] starters)
        {
            var tutorial = UI("Tutorial", canvas);
            tutorial.SetActive(false);
            var languagePicker = UI("LanguagePicker", canvas);
            Label(languagePicker.transform, "Label", "Language");

            var page1 = UI("Page1", tutorial.transform);
            Label(page1.transform, "Text", "Welcome! This short tutorial shows how to set up face tracking and your avatar.");
            var next = Button(page1.transform, "Next", "");
            next.gameObject.AddComponent<TutorialDelay>();
            var page2 = UI("Page2", tutorial.transform);
            page2.SetActive(false);
            Label(page2.transform, "Text", "Pick your camera on the start screen, then load your avatar. The settings open from the start screen.");
            next.onClick.AddListener(() => { page1.SetActive(false); page2.SetActive(true); });

            var close = Button(page2.transform, "Close", "");
            var finalButton = close.gameObject.AddComponent<TutorialDelay>();
            finalButton.tutorial = tutorial;
            finalButton.starters = starters;
            finalButton.languagePicker = languagePicker;

            var x = Button(tutorial.transform, "X", "X");
            x.onClick.AddListener(finalButton.OnClick);
            var skip = Button(canvas, "Skip", "Skip tutorial");
            skip.onClick.AddListener(() => { page1.SetActive(false); page2.SetActive(true); skip.gameObject.SetActive(false); });

            var toggler = UI("TutorialToggler", canvas, typeof(TutorialToggler)).GetComponent<TutorialToggler>();
            toggler.tutorial = tutorial;
            toggler.tutorialXButton = x.gameObject;
            toggler.skipButton = skip.gameObject;
            toggler.finalButton = finalButton;
            toggler.languagePicker = languagePicker;
        }

        /// <summary>
        /// Order matters: index 0 is the panel shown at start and gets BuildGeneral, and index 5
        /// gets BuildAbout. Each name also becomes a panel name that other builders find by path,
        /// so renaming Camera or Expressions breaks those lookups.
        /// </summary>
        static readonly string[] Tabs = { "General", "Tracking", "Expressions", "Camera", "Avatar", "About" };

        static GameObject BuildSettings(Transform canvas)
        {
            var settings = UI("Settings", canvas);
            settings.SetActive(false);
            var tabs = UI("Tabs", settings.transform);
            var panels = new GameObject[Tabs.Length];
            var images = new Image[Tabs.Length];
            for (int i = 0; i < Tabs.Length; i++)
            {
                panels[i] = UI(Tabs[i], settings.transform, typeof(VerticalLayoutGroup), typeof(AdjustVerticalLayoutSize));
                panels[i].GetComponent<VerticalLayoutGroup>().spacing = 4;
                panels[i].SetActive(i == 0);
                images[i] = Button(tabs.transform, Tabs[i], Tabs[i]).GetComponent<Image>();
            }
            // This second pass needs the complete arrays. Each TabSwitch gets its own panel as
            // goOn and the other five images and panels; tab 2 (Expressions), for example, gets
            // panels 0, 1, 3, 4 and 5 as goOff. FindAll runs at once, so the captured loop
            // variable still holds this tab's index.
            for (int i = 0; i < Tabs.Length; i++)
            {
                var tab = images[i].gameObject.AddComponent<TabSwitch>();
                tab.others = Array.FindAll(images, im => im != images[i]);
                tab.goOn = panels[i];
                tab.goOff = Array.FindAll(panels, p => p != panels[i]);
            }
            BuildGeneral(panels[0].transform);
            BuildAbout(panels[5].transform);

            // The close button only hides Settings; the object is returned so Build can wire the
            // start screen's button that shows it again.
            var close = Button(settings.transform, "Close", "Close");
            close.gameObject.AddComponent<ButtonKeyListener>();
            close.onClick.AddListener(() => settings.SetActive(false));
            return settings;
        }

        static void BuildGeneral(Transform panel)
        {
            var drift = Toggle(panel, "Drift", "Drift back");
            var driftSetting = drift.gameObject.AddComponent<SettingToggle>();
            driftSetting.settingName = "Drift";

            // Both the slider's start value and the SettingSlider default are 1; change them
            // together.
            var wind = Slider(panel, "WindStrength", 0f, 5f, 1f);
            var windSetting = wind.gameObject.AddComponent<SettingSlider>();
            windSetting.settingName = "WindStrength";
            windSetting.defaultValue = 1f;

            var mode = Dropdown(panel, "IFacialMocapMode", "iFacialMocap", "FaceMotion3D");
            mode.gameObject.AddComponent<SettingDropdown>().settingName = "IFacialMocapMode";
        }

        static void BuildAbout(Transform panel)
        {
            var link = UI("Link", panel, typeof(TextMeshProUGUI), typeof(OpenLink));
            link.GetComponent<TextMeshProUGUI>().text = "https://vrm.dev/en/";
            Button(panel, "OpenLogs", "Open logs").gameObject.AddComponent<OpenLogs>();
            // Only this button gets an explicit click listener here; OpenLogs and OpenLink are
            // just attached.
            var folder = Button(panel, "LogFolder", "Show log folder");
            var showFolder = folder.gameObject.AddComponent<ShowLogFolder>();
            folder.onClick.AddListener(showFolder.OnClick);
            var ip = Label(panel, "IP", "IP:");
            ip.gameObject.AddComponent<ShowIP>().text = ip;
            ip.gameObject.AddComponent<LocalizedStatic>().notLocalized = true;
        }

        // Small builders for UI objects, in the shape the engine's default controls have.

        public static GameObject UI(string name, Transform parent, params Type[] components)
        {
            // SetParent with false keeps the local values instead of adjusting them to hold the
            // world position.
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            var rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(160, 30);
            // Components are added in the given order; with none, the result is a bare sized
            // object, as used for containers.
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        public static Text Label(Transform parent, string name, string text)
        {
            var label = UI(name, parent, typeof(Text)).GetComponent<Text>();
            label.text = text;
            return label;
        }

        public static Button Button(Transform parent, string name, string text)
        {
            var button = UI(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            // Without a targetGraphic the button's colour transitions have nothing to tint. The
            // child label is named Text, a name the hotkey row later finds.
            button.targetGraphic = button.GetComponent<Image>();
            Label(button.transform, "Text", text);
            return button;
        }

        public static Toggle Toggle(Transform parent, string name, string text, bool isOn = false)
        {
            var toggle = UI(name, parent, typeof(Toggle)).GetComponent<Toggle>();
            // No onValueChanged listener fires for the start value; the text goes on a child named
            // Label.
            toggle.SetIsOnWithoutNotify(isOn);
            Label(toggle.transform, "Label", text);
            return toggle;
        }

        public static Slider Slider(Transform parent, string name, float min, float max, float value, bool wholeNumbers = false)
        {
            var slider = UI(name, parent, typeof(Slider)).GetComponent<Slider>();
            // Range and wholeNumbers must be set before the value, because Slider clamps (and
            // rounds) on assignment: with the default 0 to 1 range still in place, a start value
            // of 85 would become 1.
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = wholeNumbers;
            slider.SetValueWithoutNotify(value);
            var area = UI("Handle Slide Area", slider.transform);
            slider.handleRect = (RectTransform)UI("Handle", area.transform, typeof(Image)).transform;
            ((RectTransform)slider.handleRect).sizeDelta = new Vector2(20, 20);
            return slider;
        }

        public static Dropdown Dropdown(Transform parent, string name, params string[] options)
        {
            var dropdown = UI(name, parent, typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
            dropdown.captionText = Label(dropdown.transform, "Label", "");
            dropdown.template = (RectTransform)UI("Template", dropdown.transform).transform;
            dropdown.itemText = Label(dropdown.template, "Item Label", "");
            // The Dropdown builds its open list from this template, so the template itself stays
            // hidden; RefreshShownValue then writes the first option into the caption.
            dropdown.template.gameObject.SetActive(false);
            dropdown.AddOptions(new System.Collections.Generic.List<string>(options));
            dropdown.RefreshShownValue();
            return dropdown;
        }

        public static InputField InputField(Transform parent, string name, string text)
        {
            var input = UI(name, parent, typeof(Image), typeof(InputField)).GetComponent<InputField>();
            input.textComponent = Label(input.transform, "Text", "");
            input.SetTextWithoutNotify(text);
            return input;
        }
    }
}
