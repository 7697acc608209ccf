/*
 * Builds the VRoid Hub panel in code from the SDK example view parts. Private fields that those
 * parts expect to be filled in the editor are set by reflection through SetField. The login
 * component gets the root view, the code input and the model list. The list's row template is kept
 * under an inactive "Prefabs" root. The conditions view starts hidden.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using VRoidSDK.Examples.Core.View;
using VRoidSDK.Examples.Core.View.Parts;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>The VRoid Hub panel: sign-in view, model list with its tabs, conditions of the chosen model.</summary>
        static void BuildVRoidHub(Transform canvas)
        {
            var hub = UI("VRoidHub", canvas, typeof(RootView), typeof(VRoidAvatarInfo), typeof(VRoidHubLogin));
            var root = hub.GetComponent<RootView>();
            var login = hub.GetComponent<VRoidHubLogin>();
            // Message creates every message hidden with the given text, so this error line shows
            // nothing until it is set.
            root.ApiErrorMessage = Message(hub.transform, "ApiError", "");
            login.rootView = root;

            var view = root.loginView = UI("Login", hub.transform).AddComponent<LoginView>();
            view.loginButton = HubButton(view.transform, "Login", "Log in to VRoid Hub", login.Login);
            view.codeField = UI("Code", view.transform).AddComponent<LabelCodeField>();
            view.codeField.Label = Message(view.codeField.transform, "Label", "Enter the code shown in the browser");
            // It is switched on explicitly because Message hides every message it creates.
            view.codeField.Label.Active = true;
            login.code = InputField(view.codeField.transform, "Input", "");
            view.loginConnectButton = HubButton(view.transform, "Connect", "Connect", login.Connect);
            view.logoutButton = HubButton(view.transform, "Logout", "Log out", login.Logout);
            view.accountInfo = UI("Account", view.transform).AddComponent<IconText>();
            // The field name must match the SDK part's private field exactly, or SetField throws.
            SetField(view.accountInfo, "_text", Label(view.accountInfo.transform, "Name", ""));
            SetField(view.accountInfo, "_icon", Thumbnail(view.accountInfo.transform, "Icon"));
            view.connectionFailureMessageText = Message(view.transform, "ConnectionFailed", "Could not connect to VRoid Hub.");
            view.loginFailureMessageText = Message(view.transform, "LoginFailed", "Login failed. Please check the code.");

            var select = login.avatarSelect = UI("Models", hub.transform, typeof(VRoidAvatarSelect)).GetComponent<VRoidAvatarSelect>();
            select.rootView = root;
            select.tab = UI("Tabs", select.transform).AddComponent<Tab>();
            var items = new List<ToggleImage>();
            foreach (var name in new[] { "Mine", "Hearts" })
            {
                // Read before Add, so "Mine" gets 0 and "Hearts" gets 1. Being a fresh local in
                // each pass, every click handler keeps its own index.
                int index = items.Count;
                var button = Button(select.tab.transform, name, name == "Mine" ? "My models" : "Hearts");
                var item = button.gameObject.AddComponent<ToggleImage>();
                item.image = button.GetComponent<Image>();
                items.Add(item);
                button.onClick.AddListener(() => select.ShowTab(index));
            }
            // The field's type must accept a List<ToggleImage>, or SetValue throws an
            // ArgumentException.
            SetField(select.tab, "_tabItems", items);
            select.tab.ActiveIndex = 0;
            select.content = UI("List", select.transform, typeof(VerticalLayoutGroup)).transform;

            // An existing "Prefabs" root is reused if there is one. It is deactivated so the row
            // template under it is never shown.
            var prefabs = PlayerLoop.SceneRoots.FirstOrDefault(r => r.name == "Prefabs") ?? new GameObject("Prefabs");
            prefabs.SetActive(false);
            select.rowPrefab = Button(prefabs.transform, "VRoidModel", "").gameObject;
            // The thumbnail inside the row template is named "Thumbnail".
            Thumbnail(select.rowPrefab.transform, "Thumbnail");

            var info = hub.GetComponent<VRoidAvatarInfo>();
            info.view = UI("Conditions", hub.transform);
            info.title = Label(info.view.transform, "Title", "");
            info.allowedUser = Label(info.view.transform, "AllowedUser", "");
            info.violence = Label(info.view.transform, "Violence", "");
            info.sexual = Label(info.view.transform, "Sexual", "");
            info.commercialUse = Label(info.view.transform, "Commercial", "");
            info.license = Label(info.view.transform, "License", "");
            Button(info.view.transform, "Confirm", "I agree to these conditions").onClick.AddListener(info.Confirm);
            info.view.SetActive(false);
        }

        /// <summary>
        /// Type.GetField with NonPublic finds private fields declared on the runtime type itself,
        /// not those of a base class. A miss returns null, and the SetValue call then throws a
        /// NullReferenceException.
        /// </summary>
        static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        static Message Message(Transform parent, string name, string text)
        {
            // The Text component is stored into the private field before the Text property is
            // assigned, and every message ends up hidden.
            var message = UI(name, parent).AddComponent<Message>();
            SetField(message, "_text", message.gameObject.AddComponent<Text>());
            message.Text = text;
            message.Active = false;
            return message;
        }

        /// <summary>
        /// Two buttons are involved: the Unity UI button made by Button gets the click action, and
        /// the SDK part added beside it is pointed at that button.
        /// </summary>
        static VRoidSDK.Examples.Core.View.Parts.Button HubButton(Transform parent, string name, string text, UnityEngine.Events.UnityAction action)
        {
            var button = Button(parent, name, text);
            button.onClick.AddListener(action);
            var part = button.gameObject.AddComponent<VRoidSDK.Examples.Core.View.Parts.Button>();
            SetField(part, "_button", button);
            return part;
        }

        static LoadImage Thumbnail(Transform parent, string name)
        {
            // RawImage is added with the object so LoadImage can be given it through its private
            // field.
            var image = UI(name, parent, typeof(RawImage)).AddComponent<LoadImage>();
            SetField(image, "_rawImage", image.GetComponent<RawImage>());
            return image;
        }
    }
}
