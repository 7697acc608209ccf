/*
 * Exposes a Slider's value as a float; the Slider clamps what it stores to its own min and max.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VRoidSDK.Examples.Core.View.Parts
{
    public class ProgressBar : BaseView
    {
        [SerializeField]
        private Slider _slider;

        public float Value
        {
            get => _slider.value;
            set => _slider.value = value;
        }
    }
}
