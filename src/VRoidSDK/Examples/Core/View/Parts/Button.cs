/*
 * Wraps a Unity UI Button so scripts can switch whether it accepts clicks and can reach its label
 * Message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VRoidSDK.Examples.Core.View.Parts
{
    public class Button : BaseView
    {
        [SerializeField] private UnityEngine.UI.Button _button;
        public Message Message;

        public bool Enable
        {
            get => _button.interactable;
            set => _button.interactable = value;
        }
    }
}
