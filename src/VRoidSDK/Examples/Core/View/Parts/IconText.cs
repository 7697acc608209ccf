/*
 * Pairs a text label with an icon; Set writes the text at once, while the icon goes through
 * LoadImage and may arrive later from the network.
 */
using Caldatra.VroidSdk.Api.DataModel;
using UnityEngine;
using UnityEngine.UI;

namespace VRoidSDK.Examples.Core.View.Parts
{
    public class IconText : BaseView
    {
        [SerializeField] private Text _text;
        [SerializeField] private LoadImage _icon;

        public void Set(string text, WebImage icon)
        {
            _text.text = text;
            _icon.Load(icon);
        }
    }
}
