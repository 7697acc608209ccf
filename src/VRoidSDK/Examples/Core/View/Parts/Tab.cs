/*
 * Keeps one of several ToggleImage items active. Setting ActiveIndex records the index and turns
 * each item on or off by whether its position matches it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRoidSDK.Examples.Core.View.Parts
{
    public class Tab : BaseView
    {
        [SerializeField] private List<ToggleImage> _tabItems;

        /// <summary>
        /// Serialized start index; the Inspector value is not applied to the items until
        /// ActiveIndex is set.
        /// </summary>
        [SerializeField] private int _activeIndex;

        public int ActiveIndex
        {
            get => _activeIndex;
            set
            {
                // Values outside the items are ignored, so one item always stays active.
                if (value < 0 || value >= _tabItems.Count)
                {
                    return;
                }
                _activeIndex = value;

                // Example: with three items and value 1, items 0 and 2 get false and item 1 gets
                // true.
                for (var i = 0; i < _tabItems.Count; i++)
                {
                    _tabItems[i].ToggleActive = i == value;
                }
            }
        }
    }
}
