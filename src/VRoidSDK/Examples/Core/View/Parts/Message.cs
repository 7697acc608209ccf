/*
 * Thin wrapper that gives scripts read and write access to a Unity UI Text's string.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VRoidSDK.Examples.Core.View.Parts
{
    public class Message : BaseView
    {
        [SerializeField] private Text _text;

        public string Text
        {
            get => _text.text;
            set => _text.text = value;
        }
    }
}
