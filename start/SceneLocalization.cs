/*
 * Sets the version string and a window-title callback, then creates the instance manager and one
 * Localizer. Two language dropdowns, on the language picker and in General, both get SetLanguage
 * with that localizer. The About panel gets version and credits texts, whose braces are
 * placeholders left for their components, and a thanks label with a German translation. A hidden
 * update notice is handed to an UpdateCheck object. Text is the helper that makes a TextMeshPro
 * label under a parent.
 */
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Start
{
    public static partial class SceneBuilder
    {
        [DllImport("user32.dll")]
        static extern int GetWindowTextA(System.IntPtr hwnd, StringBuilder text, int size);

        /// <summary>
        /// Languages, the version and window title, the instance manager and the update notice.
        /// </summary>
        static void BuildLocalization(Transform canvas)
        {
            Application.version = "1.4.2";
            // The title is read again each time the delegate is called. GetWindowTextA writes at
            // most Capacity characters, 512 including the terminator, into the builder.
            PlayerConsole.WindowTitle = () => { var sb = new StringBuilder(512); GetWindowTextA((System.IntPtr)1, sb, sb.Capacity); return sb.ToString(); };
            new GameObject("InstanceManager", typeof(InstanceManager));
            var localizer = new GameObject("Localizer", typeof(Localizer)).GetComponent<Localizer>();

            // This picker and the General one below share the same localizer, so a choice made in
            // either one goes to it.
            var tutorialPicker = Dropdown(canvas.Find("LanguagePicker"), "Dropdown");
            tutorialPicker.gameObject.AddComponent<SetLanguage>().localizer = localizer;
            var general = canvas.Find("Settings/General");
            Label(general, "LanguageLabel", "Language");
            Dropdown(general, "Language").gameObject.AddComponent<SetLanguage>().localizer = localizer;
            Label(general, "QualityLabel", "Quality");
            Dropdown(general, "Quality", "Low", "High").gameObject.AddComponent<LocalizedDropdownTag>();

            var about = canvas.Find("Settings/About");
            Text(about, "Version", "Version {version}").gameObject.AddComponent<SetVersion>();
            // The credits fill in their own text, so the label table leaves them alone.
            var credits = Text(about, "Credits", "{translation_credits}").gameObject;
            credits.AddComponent<SetTranslationCredits>();
            credits.AddComponent<LocalizedStatic>().notLocalized = true;
            var thanks = Label(about, "Thanks", "Thanks for using this program!").gameObject.AddComponent<LocalizedStatic>();
            // Only one translation is given, keyed by the language code de.
            thanks.translations = new[] { new LocalizedStatic.Translation { code = "de", text = "Danke, dass du dieses Programm benutzt!" } };
            var notice = Text(canvas, "UpdateNotice", "A new version ({version}) is available.");
            // The notice starts inactive, and its {version} text is left as a literal here.
            notice.gameObject.SetActive(false);
            UI("UpdateCheck", canvas, typeof(UpdateCheck)).GetComponent<UpdateCheck>().updateNotice = notice;
        }

        /// <summary>
        /// UI creates the named object with a TextMeshProUGUI under parent; the text is set before
        /// the component is returned.
        /// </summary>
        static TextMeshProUGUI Text(Transform parent, string name, string text)
        {
            var label = UI(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }
    }
}
