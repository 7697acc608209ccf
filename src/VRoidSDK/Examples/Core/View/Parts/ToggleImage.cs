using UnityEngine;
using UnityEngine.UI;

namespace VRoidSDK.Examples.Core.View.Parts
{
    /// <summary>
    /// A tab item's image: the active colour while its tab is chosen, the inactive one otherwise.
    /// </summary>
    public class ToggleImage : MonoBehaviour
    {
        public Image image;
        public Color activeColor = Color.white;
        public Color inactiveColor = new Color(0.6f, 0.6f, 0.6f, 1f);
        private bool _active;

        public bool ToggleActive
        {
            get => _active;
            set
            {
                _active = value;
                image.color = value ? activeColor : inactiveColor;
            }
        }
    }
}
